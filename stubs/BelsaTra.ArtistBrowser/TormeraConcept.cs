// Stand-in for the host artist browser's concepts: what a selected proposal stands for (an artist, a genre, a track, ...).
using System.Collections.Generic;
using MediaManager.ViewModel;

namespace BelsaTra.ArtistBrowser
{
    public enum ConceptTypes
    {
        SearchTerm,
        Genre,
        Artist,
        Album,
        ArtistTrack,
        Track,
        MultipleSelection,
        SearchSpecial,
        RadioStation
    }

    public abstract class TormeraConcept
    {
        protected TormeraConcept(ConceptTypes conceptType)
        {
            ConceptType = conceptType;
        }

        public ConceptTypes ConceptType { get; }
    }

    public class TormeraConcept_SearchTerm : TormeraConcept
    {
        public TormeraConcept_SearchTerm(string searchTerm) : base(ConceptTypes.SearchTerm)
        {
            SearchTerm = searchTerm;
        }

        public string SearchTerm { get; }
    }

    public class TormeraConcept_Genre : TormeraConcept
    {
        public TormeraConcept_Genre(string genreName, string genreUid) : base(ConceptTypes.Genre)
        {
            GenreName = genreName;
            GenreUid = genreUid;
        }

        public string GenreName { get; }
        public string GenreUid { get; }

        /// <summary>
        /// The "other genres" entry has no name.
        /// </summary>
        public bool IsOtherGenres => GenreName == null;
    }

    public class TormeraConcept_Artist : TormeraConcept
    {
        public TormeraConcept_Artist(string artistName, string artistUid) : base(ConceptTypes.Artist)
        {
            ArtistName = artistName;
            ArtistUid = artistUid;
        }

        public string ArtistName { get; }
        public string ArtistUid { get; }

        /// <summary>
        /// The "other artists" entry has no name.
        /// </summary>
        public bool IsOtherArtists => ArtistName == null;
    }

    public class TormeraConcept_Album : TormeraConcept
    {
        public TormeraConcept_Album(string artistName, string albumName) : base(ConceptTypes.Album)
        {
            ArtistName = artistName;
            AlbumName = albumName;
        }

        public string ArtistName { get; }
        public string AlbumName { get; }
    }

    public class TormeraConcept_ArtistTrack : TormeraConcept
    {
        public TormeraConcept_ArtistTrack(string artist, string title, MediaFileVm mediaFile) : base(ConceptTypes.ArtistTrack)
        {
            Artist = artist;
            Title = title;
            MediaFile = mediaFile;
        }

        public string Artist { get; }
        public string Title { get; }

        /// <summary>
        /// The file the track was chosen from, if any.
        /// </summary>
        public MediaFileVm MediaFile { get; }
    }

    public class TormeraConcept_Track : TormeraConcept
    {
        public TormeraConcept_Track(string title, MediaFileVm mediaFile) : base(ConceptTypes.Track)
        {
            Title = title;
            MediaFile = mediaFile;
        }

        public string Title { get; }
        public MediaFileVm MediaFile { get; }
    }

    public class TormeraConcept_MultipleSelection : TormeraConcept
    {
        public TormeraConcept_MultipleSelection(List<ItemInfo> genres, List<ItemInfo> artists) : base(ConceptTypes.MultipleSelection)
        {
            Genres = genres ?? new List<ItemInfo>();
            Artists = artists ?? new List<ItemInfo>();
        }

        /// <summary>
        /// An empty list means no restriction.
        /// </summary>
        public List<ItemInfo> Genres { get; }
        public List<ItemInfo> Artists { get; }

        public class ItemInfo
        {
            public ItemInfo(string uid, string name)
            {
                Uid = uid;
                Name = name;
            }

            public string Uid { get; }
            public string Name { get; }
        }
    }

    public class TormeraConcept_SearchSpecial : TormeraConcept
    {
        public TormeraConcept_SearchSpecial(SearchProposals proposalType, string favlistUid = null) : base(ConceptTypes.SearchSpecial)
        {
            ProposalType = proposalType;
            FavlistUid = favlistUid;
        }

        public SearchProposals ProposalType { get; }
        public string FavlistUid { get; }
    }

    public class TormeraConcept_RadioStation : TormeraConcept
    {
        private readonly RadioStreamItem streamItem;

        public TormeraConcept_RadioStation(RadioStreamItem streamItem) : base(ConceptTypes.RadioStation)
        {
            this.streamItem = streamItem;
        }

        public RadioStreamItem getStreamItem()
        {
            return streamItem;
        }
    }

    public class RadioStreamItem
    {
        public string StreamName { get; set; }
    }
}
