/*
 * Builds the Music tab's overview page: top-hit tracks, artists, albums, playlists, similar
 * artists and the tracks of an expanded album. The four overview collections are only created once
 * the tab's view model reports it is initialized; until then their fields stay null and the
 * handlers that use them do nothing. After that, every change in a collection's list is mirrored
 * into the matching list on the shared overview Vm through SynchronizeLists. OnPopulateStarted
 * fills each section chosen by the ContentType flags from the current main selection. The item
 * classes at the end wrap tracks, album groups and playlists as overview tiles.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using TormeraComponents;
using TormeraItems;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using ManagedInterfaces;
using MediaManager.ItemDisplay;
using MediaManager.Model;
using MediaManager.TabPlaylists;
using MediaManager.Utils;
using MediaManager.ViewModel;
using MediaManager.ViewModel.FilesView;
using Music;
using MOP;
using NewArtistBrowser;
using NewArtistBrowser.Controls;
using NewArtistBrowser.ViewModel;
using BelsaTra.ArtistBrowser;
using BelsaTra.Utils;

namespace MediaManager.TabMusic
{
    internal class OverviewBusinessLogic_MusicTab : OverviewBusinessLogic
    {
        private Overview_TopHitsCollection topHitsCollection;
        private Overview_ArtistCollection artistCollection;
        private Overview_AlbumCollection albumCollection;
        private Overview_ExpandedAlbumTracks expandedTracksForAlbum;

        /// <summary>
        /// Collection setup is deferred through RunAfterInitialization, so the constructor only
        /// stores the view model and registers callbacks.
        /// </summary>
        public OverviewBusinessLogic_MusicTab(MusicTabBusinessLogic businessLogic) :
            base(businessLogic.Vm.MusicDataModel)
        {
            MusicTabVm = businessLogic.Vm;
            MusicTabVm.RunAfterInitialization(OnMusicTabVmInitialized);


            // Rebinds the top hits to the current track view whenever IsAllMusicSelected changes.
            MusicTabVm.IfPropertyChanged(OnIsAllMusicSelectedChanged, nameof(MusicTabVm.IsAllMusicSelected));
        }

        /// <summary>
        /// Creates all four collections in one pass, so a non-null topHitsCollection means the
        /// other three exist as well.
        /// </summary>
        private void OnMusicTabVmInitialized()
        {
            var musicTabVm = MusicTabVm;
            topHitsCollection = new Overview_TopHitsCollection(musicTabVm.RichTracksView, true)
            {
                CurrentProposal = musicTabVm.MusicDataModel.MainItemSelection
            };

            topHitsCollection.ObservableList.CollectionChanged += (s, e) => SynchronizeLists(topHitsCollection.ObservableList, Vm.Tracks, e);
            // Keeps the top hits tied to whatever the data model currently has as its main
            // selection.
            musicTabVm.MusicDataModel.MainItemSelectionChanged += (s, e) => { topHitsCollection.CurrentProposal = musicTabVm.MusicDataModel.MainItemSelection; };

            MoManager.Instance.DeviceManager.DevicesChanged += (s, e) => topHitsCollection.Refresh();
            artistCollection = new Overview_ArtistCollection(musicTabVm.ArtistsView);
            artistCollection.ObservableList.CollectionChanged += (s, e) => SynchronizeLists(artistCollection.ObservableList, Vm.Artists, e);
            albumCollection = new Overview_AlbumCollection(musicTabVm.AlbumsView);
            albumCollection.ObservableList.CollectionChanged += (s, e) => SynchronizeLists(albumCollection.ObservableList, Vm.Albums, e);
            expandedTracksForAlbum = new Overview_ExpandedAlbumTracks(musicTabVm);
            expandedTracksForAlbum.OverviewItems.CollectionChanged += OnExpandedTracksForAlbumCollectionChanged;
            // Pushes the current visibility into the new collections before the first population.
            OnIsVisibleChanged();
            PopulateOverviewData();
        }

        private MusicTabVm MusicTabVm { get; }

        public override bool IsOverviewTabSelected => MusicTabVm.ViewOptions.ViewDisplayType == ViewDisplayTypes.Overview;
        public override bool IsInitialized => MusicTabVm.IsInitialized;
        /// <summary>
        /// Population is allowed only while the overview tab is the current tab of the main window.
        /// </summary>
        public override bool ShouldPopulate => MainWndStatus.Instance.CurrentTabSelection == TormeraTabViews.tabOverview;

        public override bool IsVisible
        {
            get => base.IsVisible;
            // Every assignment is passed on to the four collections through OnIsVisibleChanged.
            set
            {
                base.IsVisible = value;
                OnIsVisibleChanged();
            }
        }

        private void OnIsVisibleChanged()
        {
            // The collections do not exist before initialization, so there is nothing to update
            // yet.
            if (topHitsCollection == null)
                return;

            var isVisible = IsVisible;
            topHitsCollection.IsVisible = isVisible;
            artistCollection.IsVisible = isVisible;
            albumCollection.IsVisible = isVisible;
            expandedTracksForAlbum.IsVisible = isVisible;
        }

        private void OnIsAllMusicSelectedChanged()
        {
            // The null check covers changes that arrive before initialization.
            topHitsCollection?.ChangeParent(MusicTabVm.RichTracksView, true);
        }

        /// <summary>
        /// Replays one change from a source list on the target list, so the target does not have to
        /// be rebuilt on every edit.
        /// </summary>
        private void SynchronizeLists<T>(IEnumerable<T> source, ObservableCollectionWithLimit<T> target,
            NotifyCollectionChangedEventArgs e)
        {
            // A null target occurs, for example, when the expanded tile is not an album; the event
            // is then ignored.
            if (source == null || target == null)
                return;

            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    // Items are inserted one after another from the reported index. For example,
                    // two items added at index 3 become Insert(3, a) and Insert(4, b).
                    if (e.NewItems != null && e.NewStartingIndex >= 0)
                    {
                        var next = e.NewStartingIndex;
                        foreach (var item in e.NewItems.OfType<T>())
                            target.Insert(next++, item);
                        return;
                    }

                    break;
                // When this guard holds, each removed item is dropped at OldStartingIndex, because
                // the following items move down after every RemoveAt.
                case NotifyCollectionChangedAction.Remove:
                    if (e.OldItems != null && e.NewStartingIndex >= 0)
                    {
                        var next = e.OldStartingIndex;
                        foreach (var _ in e.OldItems.OfType<T>())
                            target.RemoveAt(next);
                        return;
                    }

                    break;
            }

            // Any other action, including Reset, Move, Replace or an event without usable items or
            // indexes, rebuilds the target from the whole source.
            target.SetAll(source);
        }

        private void OnExpandedTracksForAlbumCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Mirrors the expanded album's track list into the children of the tile that is
            // currently expanded, but only when that tile is an album.
            SynchronizeLists(expandedTracksForAlbum.OverviewItems, (Vm.ExpandedTile as OverviewAlbumItem)?.Children, e);
        }

        protected override void OnPopulateStarted()
        {
            // Tile counts come from the grid size. For example, 4 track columns and 3 track rows
            // give a limit of 12.
            if (ContentType.HasFlag(ContentTypes.TopHits))
                PopulateTopHits(MainItemSelection, Vm.TrackColumns * Vm.TrackRows);

            if (ContentType.HasFlag(ContentTypes.Playlists))
                PopulatePlaylists(MainItemSelection, Vm.TilesLimit);

            // Runs after top hits and playlists have been filled and before albums and artists.
            CollectionChangedManager?.SyncResultsToVm();
            if (ContentType.HasFlag(ContentTypes.Albums))
                PopulateAlbums(MainItemSelection, Vm.TilesLimit);

            if (ContentType.HasFlag(ContentTypes.TopArtists))
                PopulateTopArtists(MainItemSelection, Vm.ArtistColumns * Vm.ArtistRows);

            if (ContentType.HasFlag(ContentTypes.SimilarArtists))
                PopulateSimilarArtists(MainItemSelection as ArtistProposal, Vm.ArtistColumns * Vm.ArtistRows);

            // Track selection runs last because it looks up the track in Vm.Albums, which
            // PopulateAlbums has just filled.
            if (MainItemSelection is ArtistTrackProposal trackSelection)
                SelectTrack(trackSelection);
        }

        private void SelectTrack(ArtistTrackProposal trackSelection)
        {
            // Takes the first album that has a child with the track's title; matching is by title
            // only.
            var album = Vm.Albums.FirstOrDefault(a => a.Children.Select(c => c.Title).Contains(trackSelection.TrackTitle));
            if (album != null)
            {
                Vm.ExpandedTile = album;
                Vm.SelectedItems.Add(album);
                var track = album.Children.FirstOrDefault(ot => Equals(ot.Title, trackSelection.TrackTitle));
                if (track != null)
                {
                    // The selected tracks are replaced by the one match rather than added to.
                    Vm.SelectedTracks.Clear();
                    Vm.SelectedTracks.Add(track);
                }
            }
        }

        protected override void PopulateAlbums(SearchProposalItem proposal, int limit)
            => Vm.Albums.SetAll(albumCollection);

        /// <summary>
        /// Playlists are appended to Vm.Playlists without clearing it first. Proposal types not
        /// listed below add nothing.
        /// </summary>
        protected override void PopulatePlaylists(SearchProposalItem proposal, int limit)
        {
            var playlists = MoManager.Instance.MiniPlayerVm.UserPlaylists;

            IEnumerable<OverviewPlaylistItem> playlistItems = null;
            switch (proposal)
            {
                case ArtistProposal artistProposal:
                    playlistItems = playlists.Where(p => p.MediaFiles.Any(m => m.Artist?.Name == artistProposal.ArtistName))
                        .Select(p => new OverviewPlaylistItem_MusicTab(p));
                    break;
                case GenreProposal genreProposal:
                    playlistItems = playlists.Where(p => p.MediaFiles.Any(m => m.Genre?.Name == genreProposal.Name))
                        .Select(p => new OverviewPlaylistItem_MusicTab(p));
                    break;
                case MultipleSelectionProposal _:
                case SpecialProposal_MyMusic _:
                    // For My Music or a multiple selection, a playlist qualifies if it shares at
                    // least one media file with the tracks currently visible in the tab.
                    var selectedMediaFiles = MusicTabVm?.GetVisibleTracks().OfType<MediaTrack>().Select(mt => mt.MediaFile).ToList() ?? new List<MediaFileVm>();
                    playlistItems = playlists.Where(p => p.MediaFiles.Intersect(selectedMediaFiles).Any())
                        .Select(p => new OverviewPlaylistItem_MusicTab(p));
                    break;
            }

            playlistItems?.ForEach(r => Vm.Playlists.Add(r));
        }

        protected override async void PopulateSimilarArtists(ArtistProposal proposal, int limit)
        {
            if (string.IsNullOrEmpty(proposal?.ArtistName))
                return;

            var allArtists = MoManager.Instance.DataProvider.Artists;

            // The lookup runs on a worker thread. Names are normalized and ordered by descending
            // similarity, then matched against the local library by normalized name; names with no
            // local artist are dropped. For example, if A (0.9) and B (0.5) are returned and only
            // B exists locally, one tile for B remains.
            var similarArtists = ((await Task.Run(() => MoArtistDataProvider.Instance.getSimilarArtistsListSynch(proposal.ArtistName, ArtistBrowserZoomLevel.Artist)))
                                  ?? new List<SimilarArtist>()).NotNull()
                .Where(sa => !string.IsNullOrEmpty(sa.Data?.ArtistName))
                .OrderByDescending(sa => sa.NormalizedSimilarity)
                .Select(a => a.Data.ArtistName.ToNormalizedString())
                .ToList()
                .Select(sa => allArtists.FirstOrDefault(a => a.Entity?.NormalizedName == sa))
                .NotNull()
                .Select(a => new OverviewArtistItem_MusicTab(a))
                .OfType<OverviewArtistItem>()
                .ToList();

            Vm.Artists.SetAll(similarArtists);
        }

        protected override void PopulateTopArtists(SearchProposalItem proposal, int limit)
        {
            // Sorts the artists before copying them, so the Vm list keeps the collection's order.
            artistCollection?.Sort();
            Vm.Artists.SetAll(artistCollection);
        }

        protected override void PopulateTopHits(SearchProposalItem proposal, int limit)
        {
            // With the Top Charts selection, the top tracks section is hidden and left unfilled.
            if (MainItemSelection is SpecialProposal_TopCharts)
            {
                Vm.IsTopTracksVisible = false;
                return;
            }

            Vm.Tracks.SetAll(topHitsCollection);
        }

        /// <summary>
        /// Fills or triggers the child tracks of a tile and reports through HasMoreItems whether
        /// more tracks exist than the limit allows.
        /// </summary>
        public override bool SetTileTracks(IOverviewParent parent, int limit)
        {
            parent.Children.Limit = limit;

            IEnumerable<OverviewTrackItem> tracks = null;
            switch (parent)
            {
                case OverviewPlaylistItem playlist:
                    // Playlist tracks are wrapped as track tiles and set directly on the tile's
                    // children.
                    tracks = (playlist.Source as PlaylistVm)?.MediaTracks.Select(m => new OverviewTrackItem_MusicTab(m)).OfType<OverviewTrackItem>();
                    parent.Children.Limit = limit;
                    parent.Children.SetAll(tracks);
                    break;
                case OverviewAlbumItem_MusicTab album:
                    // For albums, only the expanded album is set; the tracks then reach the tile
                    // through the OverviewItems collection-changed handler.
                    expandedTracksForAlbum.ExpandedAlbum = album.AlbumGroup.Key;
                    break;
            }

            return parent.Children.HasMoreItems;
        }

        public override void ExpandTopTrackIfNecessary(OverviewTrackItem newItem)
        {
        }
    }

    public class OverviewTrackItem_MusicTab : OverviewTrackItem, ICustomItemDisplayDataProvider
    {
        /// <summary>
        /// Copies display fields from the track's media file. A null file leaves TrackNr and Title
        /// null, Duration zero and IsVideo false.
        /// </summary>
        public OverviewTrackItem_MusicTab(MediaTrack mediaTrack, bool? isChild = null) : base(mediaTrack)
        {
            var mediaFile = mediaTrack?.MediaFile;
            var file = mediaFile?.Entity;
            TrackNr = file?.TrackNumber.ToString();
            // With no file the id part is empty, which gives "Track_".
            Uid = $"Track_{file?.Id}";
            Title = mediaFile?.Title;
            Artist = mediaFile?.ArtistToUse?.Name;
            Duration = file?.Duration ?? TimeSpan.Zero;
            PluginName = mediaTrack.PluginName;
            IsVideo = file?.IsVideo ?? false;
            ItemType = OverviewTypes.Track;
            IsDisabled = false;
            IsExpanded = mediaTrack is TrackItem_Header;
            // A track whose duplicates info reports duplicates becomes an expandable parent.
            HasChildren = mediaTrack.DuplicatesInfo?.HasDuplicates ?? false;
            // An explicit isChild wins. Otherwise the tile is a child when the track is a header
            // or its duplicates are in edit mode; for example, passing null for a header track
            // gives true.
            IsChild = isChild ?? mediaTrack is TrackItem_Header || mediaTrack.DuplicatesInfo?.IsInEditMode == true;
            IsSeparator = mediaTrack is TrackItem_HashGroupSeparator;


        }

        public override string CoverPath
        {
            // Reads the cover live from the first picture path of the entity, so values set
            // through the setter are not what the getter returns.
            get => (Source as MediaTrack)?.MediaFile?.Entity.PicturePaths.FirstOrDefault();
            protected set => base.CoverPath = value;
        }
        
        /// <summary>
        /// Falls back to an empty list when the source provides no files.
        /// </summary>
        public IEnumerable<FileVm> Files => (Source as ICustomItemDisplayDataProvider)?.Files ?? new List<FileVm>();

        public override ItemDisplayData getDisplayItem() => (Source as MediaTrack)?.ItemDisplayData;
    }

    public class OverviewAlbumItem_MusicTab : OverviewAlbumItem, ICustomItemDisplayDataProvider
    {
        public OverviewAlbumItem_MusicTab(AlbumFileGroup albumGroup) : base(albumGroup)
        {
            var album = albumGroup.Key;
            Uid = album?.Entity.Uid;
            // An album with a null or empty name gets the localized unknown-album title.
            Title = album?.Name.ToNullIfEmpty() ?? "TabMusic_UnknownAlbum".GetStringResource();
            Year = album?.Year ?? 0;
            ItemType = OverviewTypes.Album;
            CountInfo = albumGroup.CountInfo;
            // Listens for album-group notifications so the cover can refresh when the images
            // change.
            Messenger.Default.Register<AlbumFileGroup>(this, MessengerTokens.Notify, OnAlbumFileGroupChanged);
        }

        public AlbumFileGroup AlbumGroup => Source as AlbumFileGroup;

        public override object CoverPath => AlbumGroup?.ImagePaths.FirstOrDefault();

        private void OnAlbumFileGroupChanged(AlbumFileGroup albumGroup)
        {
            // A null group is a notification for all albums; otherwise only the matching group
            // refreshes its cover.
            if (albumGroup == null || albumGroup == AlbumGroup)
                Notify(nameof(CoverPath));
        }
        public IEnumerable<FileVm> Files => (Source as ICustomItemDisplayDataProvider)?.Files ?? new List<FileVm>();
        public override ItemDisplayData getDisplayItem() => (Source as ICustomItemDisplayDataProvider).getDisplayItem();
    }

    public class OverviewPlaylistItem_MusicTab : OverviewPlaylistItem, ICustomItemDisplayDataProvider
    {
        /// <summary>
        /// Playlist tiles have no cover and no year.
        /// </summary>
        public OverviewPlaylistItem_MusicTab(PlaylistVm playlist) : base(playlist)
        {
            Uid = playlist.Playlist?.Uid;
            CoverPath = null;
            Title = playlist.Name;
            Year = 0;
            ItemType = OverviewTypes.Playlist;
            CountInfo = playlist.CountInfo;
        }

        /// <summary>
        /// Only the playlist files that pass the Music tab's current filter are exposed.
        /// </summary>
        public IEnumerable<FileVm> Files => (Source as PlaylistVm).MediaFiles.Intersect(MoManager.Instance.MusicTabVm.FilteredFiles.OfType<MediaFileVm>());

        private MoItemDisplayData itemDisplayData;

        private void CreateItemDisplay()
        {
            itemDisplayData = ItemDisplayFactory.New((Source as PlaylistVm).MediaFiles);
        }

        /// <summary>
        /// The display data is built from the playlist's media files on the first call and reused
        /// on later calls.
        /// </summary>
        public override ItemDisplayData getDisplayItem()
        {
            if (itemDisplayData == null)
                CreateItemDisplay();

            return itemDisplayData;
        }
    }
}
