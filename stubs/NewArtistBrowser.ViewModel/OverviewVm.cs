// Stand-in for the host artist browser's overview view model: the tiles and tracks the overview page shows.
using System.Collections.ObjectModel;
using BelsaTra.ArtistBrowser;
using BelsaTra.Utils;
using ManagedInterfaces;

namespace NewArtistBrowser.ViewModel
{
    public class OverviewVm : BindableObject
    {
        private IOverviewParent expandedTile;
        private bool isTopTracksVisible = true;

        public ObservableCollectionWithLimit<OverviewTrackItem> Tracks { get; } = new ObservableCollectionWithLimit<OverviewTrackItem>();
        public ObservableCollectionWithLimit<OverviewArtistItem> Artists { get; } = new ObservableCollectionWithLimit<OverviewArtistItem>();
        public ObservableCollectionWithLimit<OverviewAlbumItem> Albums { get; } = new ObservableCollectionWithLimit<OverviewAlbumItem>();
        public ObservableCollectionWithLimit<OverviewPlaylistItem> Playlists { get; } = new ObservableCollectionWithLimit<OverviewPlaylistItem>();

        public ObservableCollection<object> SelectedItems { get; } = new ObservableCollection<object>();
        public ObservableCollection<OverviewTrackItem> SelectedTracks { get; } = new ObservableCollection<OverviewTrackItem>();

        /// <summary>
        /// The tile whose tracks are shown expanded, or null.
        /// </summary>
        public IOverviewParent ExpandedTile
        {
            get { return expandedTile; }
            set { SetAndNotify(ref expandedTile, value); }
        }

        public bool IsTopTracksVisible
        {
            get { return isTopTracksVisible; }
            set { SetAndNotify(ref isTopTracksVisible, value); }
        }

        /// <summary>
        /// The grid sizes of the overview page.
        /// </summary>
        public int TrackColumns { get; set; } = 2;
        public int TrackRows { get; set; } = 5;
        public int ArtistColumns { get; set; } = 5;
        public int ArtistRows { get; set; } = 2;
        public int TilesLimit { get; set; } = 20;

        /// <summary>
        /// Empties every list of the page.
        /// </summary>
        public void Clear()
        {
            Tracks.Clear();
            Artists.Clear();
            Albums.Clear();
            Playlists.Clear();
            SelectedItems.Clear();
            SelectedTracks.Clear();
            ExpandedTile = null;
        }
    }
}
