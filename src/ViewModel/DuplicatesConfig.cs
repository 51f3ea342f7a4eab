using GalaSoft.MvvmLight.Messaging;

namespace MediaManager.ViewModel
{
    /// <summary>
    /// How a track list gathers the versions of one song (same kind of media, same artist to use,
    /// same title) into one track. A change is announced by sending the config itself, so the
    /// track views that use it rebuild.
    /// </summary>
    public class DuplicatesConfig
    {
        private bool isEnabled = true;

        private DuplicatesConfig(string name)
        {
            Name = name;
        }

        /// <summary>
        /// Used by the track lists of the Music tab and by the multiple selection.
        /// </summary>
        public static DuplicatesConfig MusicDuplicates { get; } = new DuplicatesConfig("Music");

        /// <summary>
        /// Used by the smart playlists.
        /// </summary>
        public static DuplicatesConfig PlaylistDuplicates { get; } = new DuplicatesConfig("Playlist");

        public string Name { get; }

        /// <summary>
        /// When false, every file is a track of its own.
        /// </summary>
        public bool IsEnabled
        {
            get { return isEnabled; }
            set
            {
                if (isEnabled == value)
                    return;
                isEnabled = value;
                Messenger.Default.Send(this);
            }
        }

        /// <summary>
        /// The key shared by the versions of one song; a file that can't be matched gets a key of
        /// its own.
        /// </summary>
        internal object GetDuplicatesKey(MediaFileVm file)
        {
            return IsEnabled ? DuplicatesHelper.GetDuplicatesKey(file.Entity) ?? file : file;
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
