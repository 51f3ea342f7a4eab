/*
 * Builds the music tab's view-model, a chain of filtered and grouped collections that turns device
 * files into genre, artist and album columns and track lists. Each stage feeds the next: filtered
 * files, genres, selected genres, artists, selected artists, albums, selected albums. A column's
 * selection change re-runs the view of files passing it. Track lists come in pairs, one driven by
 * the selected albums and one all-items cache over all filtered files, and IsAllMusicSelected
 * switches between them. Sort changes re-key or re-sort the affected stages, and view-option
 * changes toggle visibility. Several properties return null until OnInitializing has built the
 * collections.
 */
using BelsaTra.ArtistBrowser;
using MediaManager.ViewModel;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using System;
using MediaManager.Model;
using System.Linq;
using System.ComponentModel;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using MediaManager.SpecializedCollections;
using MediaManager.DeviceConfig;
using MediaManager.SpecializedCollections.Grouping;
using ManagedInterfaces;
using System.Windows.Input;
using TormeraItems;
using MediaManager.ItemDisplay;
using MediaManager.ViewModel.FilesView;

namespace MediaManager.TabMusic
{
    public class MusicTabVm : TabBaseVm
    {
        /// <summary>
        /// Filter, Sort and ViewOptions are stored in the base class, and the typed properties
        /// below cast them back. The device-wrapper Updated handler does nothing until
        /// initialization has finished, because UpdateVisibleCollections checks IsInitialized.
        /// </summary>
        internal MusicTabVm(DataVm dataVm, DeviceConfigVm deviceConfig)
            : base(dataVm, deviceConfig)
        {
            SelectionManager = new MusicSelectionManager(this);
            base.Filter = new FilterVm();
            base.Sort = new SortVm();
            Sort.PropertyChanged += SortVm_PropertyChanged;
            base.ViewOptions = new ViewOptionsVm();
            ViewOptions.PropertyChanged += ViewOptions_PropertyChanged;
            ShowGenreColumn = new RelayCommand(() => ViewOptions.ShowGenres = true);
            DeviceCollectionWrappers.Updated += (s, e) => UpdateVisibleCollections();
        }


        public Music.MusicDataModel MusicDataModel { get; internal set; }
        public ViewOptionsVm ViewOptions { get { return base.ViewOptions as ViewOptionsVm; } }
        public FilterVm Filter { get { return base.Filter as FilterVm; } }
        public SortVm Sort { get { return base.Sort as SortVm; } }

        InOutCollection<FileVm, MediaFileVm> filteredFilesView;
        internal InOutCollection<FileVm, MediaFileVm> FilteredFilesView { get { return filteredFilesView; } }
        public IList Genres { get { return genresCollection?.ObservableList; } }
        public IList Artists { get { return artistsCollection?.ObservableList; } }
        public GroupedFilesCollection<ArtistVm> ArtistsView { get { return artistsCollection; } }
        public IList Albums { get { return albumsCollection?.ObservableList; } }
        public GroupedFilesCollection<AlbumVm> AlbumsView { get { return albumsCollection; } }
        /// <summary>
        /// While all music is selected, consumers get the caches built over every filtered file
        /// instead of the selection-driven views.
        /// </summary>
        public TrackRichView RichTracksView { get { return isAllMusicSelected ? richTracksView_AllItemsCache : richTracksView; } }
        public IList Tracks { get { return RichTracksView?.ObservableList; } }
        TrackRichView DetailsView_Current { get { return isAllMusicSelected ? detailsView_AllItemsCache : detailsView; } }
        public IList DetailsView { get { return DetailsView_Current?.ObservableList; } }

        /// <summary>
        /// Checks the details view first and listen mode second. Otherwise it uses the per-device
        /// wrappers: the wrapper matching device (an empty list if there is none), or the
        /// MediaTrack items of all wrappers merged in wrapper order.
        /// </summary>
        public IList GetVisibleTracks(DeviceVm device = null)
        {
            if (ViewOptions.IsDetailsView)
                return DetailsView;
            else if (DeviceConfig.IsListenMode)
                return Tracks;
            else
                return device != null ?
                DeviceCollectionWrappers.OfType<RichTrackViewWrapper>().FirstOrDefault(w => w.Device == device)?.ObservableList ?? new List<MediaTrack>() :
                DeviceCollectionWrappers.OfType<RichTrackViewWrapper>().SelectMany(w => w.ObservableList.OfType<MediaTrack>()).ToList();
        }

        GroupedFilesCollection<GenreVm> genresCollection;
        GroupedFilesCollection<ArtistVm> artistsCollection;
        GroupedFilesCollection<AlbumVm> albumsCollection;
        MediaFilesCollection selectedArtistsView;
        public MediaFilesCollection SelectedArtistsView { get { return selectedArtistsView; } }
        MediaFilesCollection selectedAlbumsView;
        public MediaFilesCollection SelectedAlbumsView { get { return selectedAlbumsView; } }

        TrackRichView richTracksView;
        TrackRichView detailsView;
        TrackRichView richTracksView_AllItemsCache;
        TrackRichView detailsView_AllItemsCache;

        private ApplyConceptResult applyConceptResult;
        public ApplyConceptResult ApplyConceptResult
        {
            get { return applyConceptResult; }
            set { SetAndNotify(ref applyConceptResult, value); }
        }

        public ICommand ShowGenreColumn { get; private set; }

        public MusicSelectionManager SelectionManager { get; private set; }
        public DuplicatesConfig Duplicates { get { return DuplicatesConfig.MusicDuplicates; } }

        private string facebookUrl;
        public string FacebookUrl
        {
            get { return facebookUrl; }
            set { SetAndNotify(ref facebookUrl, value); }
        }

        private string twitterUrl;
        public string TwitterUrl
        {
            get { return twitterUrl; }
            set { SetAndNotify(ref twitterUrl, value); }
        }

        public override IEnumerable<FileVm> FilteredFiles
        {
            // Falls back to an empty list until OnInitializing has created the filtered view.
            get { return (IEnumerable<FileVm>)filteredFilesView ?? new List<FileVm>(); }
        }

        bool isAllMusicSelected;
        public bool IsAllMusicSelected
        {
            get { return isAllMusicSelected; }
            set
            {
                // This only acts on a real change and needs OnInitializing to have run, because it
                // dereferences all four views. Switching on moves each view's visibility onto its
                // cache, hides the original, and fills a visible cache with ResetAndUpdate if it
                // is still empty. Switching off copies the visibility back. The notifications make
                // bindings re-read the swapped views.
                if (SetAndNotify(ref isAllMusicSelected, value))
                {
                    if (isAllMusicSelected)
                    {
                        richTracksView_AllItemsCache.IsVisible = richTracksView.IsVisible;
                        richTracksView.IsVisible = false;
                        detailsView_AllItemsCache.IsVisible = detailsView.IsVisible;
                        detailsView.IsVisible = false;
                        if (richTracksView_AllItemsCache.IsVisible && richTracksView_AllItemsCache.Count == 0)
                            richTracksView_AllItemsCache.ResetAndUpdate();
                        if (detailsView_AllItemsCache.IsVisible && detailsView_AllItemsCache.Count == 0)
                            detailsView_AllItemsCache.ResetAndUpdate();
                    }
                    else
                    {
                        richTracksView.IsVisible = richTracksView_AllItemsCache.IsVisible;
                        detailsView.IsVisible = detailsView_AllItemsCache.IsVisible;
                    }

                    Notify("RichTracksView");
                    Notify("Tracks");
                    Notify("DetailsView");
                }
            }
        }

        protected override void OnInitializing()
        {
            base.OnInitializing();

            var selectionManager = SelectionManager;

            // This is the root of the chain. It keeps only music entities that pass the filter and
            // orders them with the album-artist-track comparer through OnCompareMediaFiles.
            filteredFilesView = new InOutCollection<FileVm, MediaFileVm>(deviceFilesView, true)
            {
                DebugName = "InputFilter View",
                OutputFilter = f => f.Entity.IsMusic && Filter.Pass(f),
                Comparer = Comparer<MediaFileVm>.Create(OnCompareMediaFiles),
            };

            // Genres are grouped from all filtered files. The selected-genres view reads the same
            // input narrowed by the genre column's selection, and it is re-run whenever that
            // selection changes.
            genresCollection = new GroupedFilesCollection<GenreVm>(filteredFilesView, f => f.Genre)
            {
                DebugName = "Genres View",
                KeyComparer = Sort.GenresComparer,
            };
            var selectedGenresView = new MediaFilesCollection(filteredFilesView)
            {
                DebugName = "Selected Genres View",
                InputFilter = selectionManager.PassGenre,
            };
            selectionManager.GenresColumn.AfterSelectionChanged(() => selectedGenresView.ResetAndUpdate());

            // Artists are grouped from genre-selected files only, so the artist column lists only
            // artists in the chosen genres. Albums repeat the pattern over artist-selected files.
            artistsCollection = new GroupedFilesCollection<ArtistVm>(selectedGenresView, f => f.ArtistToUse)
            {
                DebugName = "Artists View",
                KeyComparer = Sort.ArtistsComparer,
            };
            selectedArtistsView = new MediaFilesCollection(selectedGenresView)
            {
                DebugName = "Selected Artists View",
                InputFilter = selectionManager.PassArtist,
            };
            selectionManager.ArtistsColumn.AfterSelectionChanged(() => selectedArtistsView.ResetAndUpdate());

            albumsCollection = new GroupedFilesCollection<AlbumVm>(selectedArtistsView, f => f.Album)
            {
                DebugName = "Albums View",
                KeyComparer = Sort.AlbumArtistComparer,
                TryToNotSort = true,
            };
            selectedAlbumsView = new MediaFilesCollection(selectedArtistsView)
            {
                DebugName = "Selected Albums View",
                InputFilter = selectionManager.PassAlbum,
            };
            selectionManager.AlbumsColumn.AfterSelectionChanged(() => selectedAlbumsView.ResetAndUpdate());

            // The main track list groups album-selected files by artist and album and applies
            // PassAlbum again as its own input filter. Its all-items cache reads filteredFilesView
            // directly, so no column selection affects it.
            richTracksView = new TrackRichView(selectedAlbumsView, Duplicates)
            {
                DebugName = "Rich Tracks View",
                GroupType = TrackGroup.ArtistAlbum,
                AlbumComparer = Sort.AlbumArtistComparer,
                InputFilter = selectionManager.PassAlbum,
            };

            richTracksView_AllItemsCache = new TrackRichView(filteredFilesView, Duplicates)
            {
                DebugName = "Rich Tracks View All",
                GroupType = TrackGroup.ArtistAlbum,
                AlbumComparer = Sort.AlbumArtistComparer,
            };

            // The details views keep only MediaTrack items and are set to use the details-view
            // track comparer.
            detailsView = new TrackRichView(selectedAlbumsView, Duplicates)
            {
                DebugName = "Details View",
                ForceMediaTrackComparer = true,
                OutputFilter = i => i is MediaTrack,
                MediaTrackComparer = Sort.DetailsViewRichComparer,
            };

            detailsView_AllItemsCache = new TrackRichView(filteredFilesView, Duplicates)
            {
                DebugName = "Details View All",
                ForceMediaTrackComparer = true,
                OutputFilter = i => i is MediaTrack,
                MediaTrackComparer = Sort.DetailsViewRichComparer,
            };

            // Device wrappers refresh their observable lists whenever the album-selected view
            // updates.
            selectedAlbumsView.Updated += (s, e) => DeviceCollectionWrappers.UpdateObservableList();

            selectionManager.GenresColumn.Initialize(genresCollection);
            selectionManager.ArtistsColumn.Initialize(artistsCollection);
            selectionManager.AlbumsColumn.Initialize(albumsCollection);

            // Sends through the MVVM Light messenger with the static FilteredFilesViewUpdated
            // object as both message and token, so only receivers registered with that token get
            // each update.
            filteredFilesView.Updated += (s, e) => Messenger.Default.Send(FilteredFilesViewUpdated, FilteredFilesViewUpdated);

            MusicDataModel.MainItemSelectionChanged += OnMainItemSelectionChanged;

            UpdateVisibleCollections();
        }

        int OnCompareMediaFiles(MediaFileVm x, MediaFileVm y)
        {
            return Sort.AlbumArtistTrackComparer.Compare(x, y);
        }

        /// <summary>
        /// Notifies every list property so that bindings fetch the collections built during
        /// initialization.
        /// </summary>
        protected override void OnInitialized()
        {
            Notify("Genres");
            Notify("Artists");
            Notify("Albums");
            Notify("Tracks");
            Notify("DetailsView");
        }

        /// <summary>
        /// Genre and artist comparer changes assign the new key comparer on a worker thread and
        /// then refresh the observable list. Artist changes also re-sort albums, because
        /// AlbumArtistComparer compares artists first. A details-sort change re-sorts only the
        /// details view currently shown.
        /// </summary>
        async void SortVm_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            bool resortAlbums = false;
            switch (e.PropertyName)
            {
                case nameof(SortVm.GenresComparer):
                    await SetKeyComparerAsync(genresCollection, Sort.GenresComparer);
                    break;
                case nameof(SortVm.ArtistsComparer):
                    await SetKeyComparerAsync(artistsCollection, Sort.ArtistsComparer);
                    resortAlbums = true;
                    break;
                case nameof(SortVm.AlbumsComparer):
                    resortAlbums = true;
                    break;
                case nameof(SortVm.DetailsViewSortDescription):
                    DetailsView_Current.Resort();
                    DetailsView_Current.UpdateObservableList();
                    break;
            }
            if (resortAlbums)
            {
                // Album sorting runs off the calling thread. Afterwards the album list and the
                // groups of every track view, including each device wrapper's view, are refreshed.
                await Task.Run(() => albumsCollection.Sort());
                albumsCollection.UpdateObservableList();
                RichTracksView.ResortGroups();
                DeviceCollectionWrappers.OfType<RichTrackViewWrapper>().ForEach(w => (w.Collection as TrackRichView).ResortGroups());
            }
        }

        void ViewOptions_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ViewOptions.ViewDisplayType))
                UpdateVisibleCollections();
        }

        /// <summary>
        /// At most one current track view is made visible: the details view in details mode,
        /// otherwise the rich view, and that only in listen mode. Outside listen mode,
        /// GetVisibleTracks uses the device wrappers instead.
        /// </summary>
        void UpdateVisibleCollections()
        {
            if (!IsInitialized)
                return;

            if (ViewOptions.IsDetailsView)
            {
                DetailsView_Current.IsVisible = true;
                RichTracksView.IsVisible = false;
            }
            else
            {
                DetailsView_Current.IsVisible = false;
                RichTracksView.IsVisible = DeviceConfig.IsListenMode;
            }
        }

        /// <summary>
        /// An artist proposal with a non-empty name appends one LoadMoreItem to the end of the main
        /// rich track view, and any other proposal clears the appended items. The all-items cache
        /// is never touched.
        /// </summary>
        void OnMainItemSelectionChanged(object sender, Music.MainItemSelectionChangedEventArgs e)
        {
            var artistProposal = e.NewProposal as ArtistProposal;
            if (artistProposal != null && !string.IsNullOrEmpty(artistProposal.ArtistName))
            {
                richTracksView.SetFixedItemsAddedAtTheEnd(new LoadMoreItem().Yield());
            }
            else
            {
                richTracksView.SetFixedItemsAddedAtTheEnd(new List<ICustomRichViewItem>());
            }
        }


        /// <summary>
        /// The KeyComparer assignment runs on a worker thread, and UpdateObservableList runs after
        /// the await.
        /// </summary>
        async static Task SetKeyComparerAsync<T>(GroupedCollection<MediaFileVm, T> view, IComparer<T> comparer)
        {
            await Task.Run(() => view.KeyComparer = comparer);
            view.UpdateObservableList();
        }

        public static readonly object FilteredFilesViewUpdated = new object();

        /// <summary>
        /// Each device gets its own grouped track view over the album-selected files, limited to
        /// that device's files that also pass the album selection.
        /// </summary>
        protected override IDeviceCollectionWrapper CreateDeviceCollectionWrapper(DeviceVm device)
        {
            var view = new TrackRichView(selectedAlbumsView, Duplicates)
            {
                DebugName = "Rich Tracks View (" + device.Device.Name + ")",
                InputFilter = f => f.Device == device && SelectionManager.PassAlbum(f),
                AlbumComparer = Sort.AlbumArtistComparer,
                GroupType = TrackGroup.ArtistAlbum,
            };

            return new RichTrackViewWrapper(this, device, view);
        }

        /// <summary>
        /// Handlers registered here fire on every update of the album-selected view.
        /// </summary>
        internal override void RegisterUpdatedHandler(EventHandler updatedHandler)
        {
            selectedAlbumsView.Updated += updatedHandler;
        }
    }

    /// <summary>
    /// A trailing marker item for the rich view. It always reports IsEnd and has no display data
    /// and no files. PreviousGroupCount starts at -1 and notifies when it changes.
    /// </summary>
    public class LoadMoreItem : BindableObject, ICustomRichViewItem
    {
        public bool IsEnd
        {
            get { return true; }
        }
        public ItemDisplayData getDisplayItem()
        {
            return null;
        }

        public IEnumerable<FileVm> Files { get; } = new List<FileVm>();

        private int previousGroupCount = -1;
        public int PreviousGroupCount
        {
            get => previousGroupCount;
            set => SetAndNotify(ref previousGroupCount, value);
        }
    }
}
