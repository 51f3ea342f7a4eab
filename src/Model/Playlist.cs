using ManagedInterfaces;

namespace MediaManager.Model
{
    /// <summary>
    /// Base of the playlists shown in the playlists tab.
    /// </summary>
    public abstract class Playlist : BindableObject
    {
        private string name;
        private bool appendNewRecordings;
        private bool appendToBottom;

        public abstract PlaylistTypes Type { get; }

        /// <summary>
        /// Unique id of the playlist.
        /// </summary>
        public abstract string Uid { get; }

        public virtual string Name
        {
            get => name;
            set => SetAndNotify(ref name, value, nameof(Name));
        }

        public virtual bool CanBeDeleted => false;

        /// <summary>
        /// New recordings are added to the playlist.
        /// </summary>
        public bool AppendNewRecordings
        {
            get => appendNewRecordings;
            set => SetAndNotify(ref appendNewRecordings, value, nameof(AppendNewRecordings));
        }

        /// <summary>
        /// New entries go to the end of the list instead of the start.
        /// </summary>
        public bool AppendToBottom
        {
            get => appendToBottom;
            set => SetAndNotify(ref appendToBottom, value, nameof(AppendToBottom));
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
