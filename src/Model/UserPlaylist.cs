using System.Collections.Generic;
using System.Linq;

namespace MediaManager.Model
{
    /// <summary>
    /// A playlist the user keeps. Its name, id and sort order live in its description; its
    /// entries point at files of the devices.
    /// </summary>
    public class UserPlaylist : Playlist
    {
        public UserPlaylist(PlaylistDescription playlistDescription, IEnumerable<PlaylistEntry> entries)
        {
            PlaylistDescription = playlistDescription ?? new PlaylistDescription();
            Entries = (entries ?? Enumerable.Empty<PlaylistEntry>()).ToList();
        }

        public PlaylistDescription PlaylistDescription { get; }

        public List<PlaylistEntry> Entries { get; }

        public override PlaylistTypes Type => PlaylistTypes.User;

        public override string Uid => PlaylistDescription.GetUUID();

        public override string Name
        {
            get => PlaylistDescription.Name;
            set
            {
                if (PlaylistDescription.Name != value)
                {
                    PlaylistDescription.Name = value;
                    Notify(nameof(Name));
                }
            }
        }

        public override bool CanBeDeleted => true;
    }
}
