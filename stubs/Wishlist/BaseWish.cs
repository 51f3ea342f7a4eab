// Stand-in for the host wishlist's wishes: an artist, an album or a track the user wants recorded.
using System.Collections.Generic;

namespace Wishlist
{
    public enum WishOperation
    {
        Wish,
        Unwish
    }

    public abstract class BaseWish
    {
        protected BaseWish(string uid)
        {
            Uid = uid;
        }

        public string Uid { get; }
    }

    public class ArtistWish : BaseWish
    {
        public ArtistWish(string uid, string artistName) : base(uid)
        {
            ArtistName = artistName;
        }

        public string ArtistName { get; }
    }

    public class TrackWish : BaseWish
    {
        public TrackWish(string uid, string artistName, string title) : base(uid)
        {
            ArtistName = artistName;
            Title = title;
        }

        public string ArtistName { get; }
        public string Title { get; }
    }

    public class ArtistAlbumWish : BaseWish
    {
        public ArtistAlbumWish(string uid, string artistName, string albumName, List<TrackWish> tracks, string albumUid) : base(uid)
        {
            ArtistName = artistName;
            AlbumName = albumName;
            Tracks = tracks;
            AlbumUid = albumUid;
        }

        public string ArtistName { get; }
        public string AlbumName { get; }
        public List<TrackWish> Tracks { get; }
        public string AlbumUid { get; }
    }
}
