// Stand-in for the host program's settings of the module, kept in memory with the host's usual defaults.
using MediaManager.ViewModel;

namespace ManagedConfig
{
    public class MediaManagerConfig
    {
        public static MediaManagerConfig Instance { get; } = new MediaManagerConfig();

        public bool IsMultipleSelectionEnabled { get; set; } = true;

        /// <summary>
        /// The id this computer's collection is shared under: the share id of the session stand-in's signed-in
        /// account, the same on every start.
        /// </summary>
        public string ShareId { get; set; } = "standin-share";

        public bool DontShowRemovedFromPlaylistDialog { get; set; }

        public bool DontShowRemovedFilesDialog { get; set; }

        /// <summary>
        /// Height of the music tab's upper row, as a grid length ("*" shares the space evenly).
        /// </summary>
        public string TopRowHeight { get; set; } = "*";

        public string BottomRowHeight { get; set; } = "*";

        public bool ShowGenres { get; set; } = true;

        public bool ShowArtists { get; set; } = true;

        public bool ShowAlbums { get; set; } = true;

        public LeftColumnsModes LeftColumnsMode { get; set; }

        public GenreDisplayModes GenreDisplayMode { get; set; }

        public ArtistDisplayModes ArtistDisplayMode { get; set; }

        public AlbumDisplayModes AlbumDisplayMode { get; set; }

        /// <summary>
        /// View of the music tab.
        /// </summary>
        public ViewDisplayTypes ViewDisplayType { get; set; }

        /// <summary>
        /// View of the movies/audiobooks/other tab.
        /// </summary>
        public ViewDisplayTypes MaeViewDisplayType { get; set; }

        /// <summary>
        /// Whether the file browser shows the details view.
        /// </summary>
        public bool IsFbDetailsView { get; set; }
    }
}
