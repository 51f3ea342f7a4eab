/*
 * Builds the music tab's overview sections: artist items, album items and top-hit track items,
 * each taken from a grouped or track collection, plus the tracks of one expanded album. Each
 * section is an input/output collection whose constructor sets how parent items are filtered,
 * converted and sorted. The top-hits collection fetches a ranked track list from the server for
 * the current proposal and keeps it as artist/title identifiers. Local tracks are then sorted by
 * their position in that list, and shuffled local-only tracks come after them. The artist item
 * works out its cover path and display data lazily and caches both.
 */
using MediaManager.ItemDisplay;
using MediaManager.SpecializedCollections;
using MediaManager.SpecializedCollections.Grouping;
using MediaManager.Utils;
using MediaManager.ViewModel;
using MediaManager.ViewModel.FilesView;
using Music;
using SearchMusic;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Wishlist;
using TormeraComponents;
using TormeraItems;

using BelsaTra.ArtistBrowser;
using BelsaTra.Utils;

namespace MediaManager.TabMusic
{
    /// <summary>
    /// Wraps either an artist file group or a bare artist; Source holds whichever was given, and
    /// CoverPath and Files branch on that type.
    /// </summary>
    public class OverviewArtistItem_MusicTab : OverviewArtistItem, ICustomItemDisplayDataProvider, IFilesProvider
    {
        string coverPath;
        /// <summary>
        /// Atomic once-flag: it is 0 until CoverPath is first read without an image, then 1, so
        /// only one caller of Interlocked.Exchange sees 0 and registers the load callback.
        /// </summary>
        int imageRequested;
        MoItemDisplayData itemDisplayData;

        public OverviewArtistItem_MusicTab(FileGroup<ArtistVm> artist)
            : base(artist)
        {
            Uid = artist.Key.Uid;
            Name = artist.Key.Name;
            ItemType = OverviewTypes.Artist;
        }

        public OverviewArtistItem_MusicTab(ArtistVm artist)
            : base(artist)
        {
            Uid = artist.Uid;
            Name = artist.Name;
            ItemType = OverviewTypes.Artist;
        }

        public override string CoverPath
        {
            get
            {
                // The cover path is cached once found. If the artist has no image yet, the loaded
                // path arrives later through the callback, which raises the change notification so
                // bindings refresh; the callback is registered on the first such read only.
                if (coverPath != null)
                    return coverPath;
                // Source is either an ArtistVm or a FileGroup<ArtistVm> whose Key is the artist.
                ArtistVm artist = Source as ArtistVm ?? (Source as FileGroup<ArtistVm>).Key;
                coverPath = artist?.ImagePath;
                if (coverPath == null && Interlocked.Exchange(ref imageRequested, 1) == 0)
                    artist.AfterImageLoaded(s =>
                    {
                        coverPath = s;
                        Notify("CoverPath");
                    });
                return coverPath;
            }
        }

        /// <summary>
        /// A group returns its own items. A bare artist filters the music tab's filtered files by
        /// reference equality on Artist. Anything else gets an empty list.
        /// </summary>
        public IEnumerable<FileVm> Files
        {
            get
            {
                if (Source is FileGroup<ArtistVm> group)
                    return group.Items;
                if (Source is ArtistVm artist)
                    return MoManager.Instance.MusicTabVm.FilteredFiles.OfType<MediaFileVm>().Where((mf) => mf.Artist == artist);
                else
                    return new List<FileVm>();
            }
        }

        private void CreateItemDisplay()
        {
            itemDisplayData = ItemDisplayFactory.New(Files);
        }

        /// <summary>
        /// Built on the first request from the Files of that moment and reused afterwards, so later
        /// changes to the files do not rebuild it.
        /// </summary>
        public override ItemDisplayData getDisplayItem()
        {
            if (itemDisplayData == null)
                CreateItemDisplay();
            return itemDisplayData;
        }
    }

    /// <summary>
    /// Shows the parent's media tracks ordered by the server's top-hit ranking for the current
    /// proposal; the output filter keeps only tracks with an artist and a non-empty pure title.
    /// </summary>
    public class Overview_TopHitsCollection : InOutCollection<IRichViewItem, OverviewTrackItem_MusicTab>
    {
        /// <summary>
        /// Identifiers of server tracks in ranking order; the index in this list is the sort key,
        /// so a lower index sorts first.
        /// </summary>
        List<object> topHitsFromServer = new List<object>();
        /// <summary>
        /// Sort keys for tracks matched against no server entry, starting at 1000000 in shuffled
        /// order, so they sort after any server-ranked track.
        /// </summary>
        ConcurrentDictionary<MediaTrack, int> shuffledTracks = new ConcurrentDictionary<MediaTrack, int>();
        /// <summary>
        /// Used as a set of track items already added, so duplicates are dropped across Add calls;
        /// the values are unused.
        /// </summary>
        ConcurrentDictionary<TrackItem, object> existingTracks = new ConcurrentDictionary<TrackItem, object>();

        readonly SearchMusic.OverviewBusinessLogic_SearchTab.SimpleSearchOperation_Overview searchOperation;

        bool isSearching;

        CancellationTokenSource cancellationTokenSource;
        SearchProposalItem currentProposal;

        public Overview_TopHitsCollection(IOutputCollection<IRichViewItem> parent, bool addChild = true)
            : base(parent, addChild)
        {
            // Starts hidden, and Refresh returns at once while hidden; becoming visible calls
            // OnSetVisible, which starts the first fetch.
            IsVisible = false;
            searchOperation = new SearchMusic.OverviewBusinessLogic_SearchTab.SimpleSearchOperation_Overview(
                ((SearchMusicBusinessLogic)WishesAndSearchBusinessLogicBase.Instance).DataModel,
                "MyMusic");
            DebugName = "Overview TopHits";
            Comparer = Comparer<OverviewTrackItem_MusicTab>.Create(OnCompare);
            OutputFilter = (t) => (t.Source as MediaTrack)?.TrackItem.Artist != null && (t.Source as MediaTrack)?.TrackItem.PureTitle?.Length > 0;
        }

        public SearchProposalItem CurrentProposal
        {
            get
            {
                return currentProposal;
            }
            set
            {
                // Assigning the same proposal again does nothing, so no fetch is repeated.
                if (currentProposal == value)
                    return;
                currentProposal = value;
                LogHelper.Logger.Info($"Overview_TopHitsCollection.CurrentProposal: {currentProposal}");
                Refresh();
            }
        }

        protected override void OnSetVisible()
        {
            Refresh();
        }

        public async void Refresh()
        {
            if (!IsVisible)
                return;
            try
            {
                Clear();

                // Cancelling the previous token makes its pending fetch throw at its cancellation
                // check, so only the newest proposal fills the ranking.
                cancellationTokenSource?.Cancel();
                cancellationTokenSource = new CancellationTokenSource();

                await GetTopHitsIdsFromServer(currentProposal, cancellationTokenSource.Token);

                // Runs only once the new ranking is in place, so the comparer sorts against the
                // new server order.
                this.ResetAndUpdate();
            }
            catch (OperationCanceledException)
            {
                // Do nothing
            }
            catch (Exception ex)
            {
                // A failed fetch ends the search, so later adds and removes are taken again.
                isSearching = false;
                LogHelper.Error("Overview_TopHitsCollection.Refresh", ex);
            }
        }

        async Task GetTopHitsIdsFromServer(SearchProposalItem proposal, CancellationToken cancellationToken)
        {
            // While this flag is set, `Add` and `Remove` are ignored. A failed fetch has `Refresh`
            // reset it; a cancelled one leaves it to the newer fetch that cancelled it.
            isSearching = true;

            // Cleared first, so an unknown proposal kind or an empty response leaves no ranking,
            // and every track falls back to the shuffled order.
            topHitsFromServer.Clear();

            List<jData.media.Track> tracksToAdd = new List<jData.media.Track>();

            if (proposal is ArtistProposal artistProposal)
            {
                // Capped at 100 tracks. The token passed to Task.Run only stops a task that has
                // not started, so a call that is already running completes and the check below
                // catches the cancellation.
                var track = await Task.Run(() => TormeraServerAPI.ArtistBrowserAPI.getTopTracksForArtist(artistProposal.ArtistName, 100), cancellationToken);
                tracksToAdd = track?.data?.ToList();
            }
            else if (proposal is GenreProposal genreProposal)
            {
                var tracks = await searchOperation.GetTopHitsOfGenreAsync(genreProposal.UId);
                tracksToAdd = tracks?.tracks?.OfType<jData.media.Track>().ToList();
            }
            else if (proposal is SpecialProposal_MyMusic mmProposal)
            {
                // For the user's own music, a temporary list is first built from local files, and
                // its top hits are then read by the proposal's main item uid.
                await SearchMusicBusinessLogic.CreateTemplistFromLocalMusicAsync(mmProposal);
                var tracks = await searchOperation.GetTopHitsOfTemplistAsync(mmProposal.getMainItemUid());
                tracksToAdd = tracks?.tracks?.OfType<jData.media.Track>().ToList();
            }

            // Reached after every branch, so a superseded fetch throws here before it touches
            // topHitsFromServer.
            cancellationToken.ThrowIfCancellationRequested();

            if (tracksToAdd?.Count > 0)
            {
                ExecuteWithWriteLock(delegate
                {
                    // Tracks lacking an artist or title give null identifiers and are dropped, so
                    // list indexes keep the server's relative order but not its exact positions.
                    // The write happens under the collection's write lock because OnCompare reads
                    // this list.
                    topHitsFromServer.AddRange(tracksToAdd.Select(BuildIdentifier).NotNull());
                }, "GetTopHitsIdsFromServer");
            }

            isSearching = false;
        }

        /// <summary>
        /// Both reset and Clear empty the duplicate set and the shuffle keys, so items can be added
        /// afresh afterwards.
        /// </summary>
        protected override void OnReset()
        {
            existingTracks.Clear();
            shuffledTracks.Clear();

            base.OnReset();
        }

        public override void Clear()
        {
            existingTracks.Clear();
            shuffledTracks.Clear();

            base.Clear();
        }

        public override void Add(params OverviewTrackItem_MusicTab[] items)
        {
            // Adds that arrive while a fetch is running are discarded, not queued.
            if (isSearching || items.Length == 0)
                return;

            // Randomly calculates the ordering
            var tracks = ParentItems.OfType<MediaTrack>().ToList();
            // Seeding with the track count gives the same shuffle whenever the parent holds the
            // same number of tracks.
            RandomHelper.Shuffle(new Random(tracks.Count), tracks);
            shuffledTracks.Clear();
            int index = 1000000; // make sure orderering based on server results is bigger than for any tracks only available locally (TC129)
            // Recomputed on every Add over all of the parent's media tracks, not only the new
            // items. Example: three tracks shuffled to B, A, C get keys 1000000, 1000001 and
            // 1000002.
            tracks.ForEach((t) => shuffledTracks[t] = index++);

            var addItems = new List<OverviewTrackItem_MusicTab>(items.Length);
            foreach (var item in items)
            {
                TrackItem track = (item.Source as MediaTrack)?.TrackItem;

                // Duplicates are found by TrackItem, so when two items wrap media tracks that
                // share a TrackItem, only the first is added.
                if (!existingTracks.ContainsKey(track))
                {
                    addItems.Add(item);
                    existingTracks.TryAdd(track, null);
                }
            }

            base.Add(addItems.ToArray());
        }

        public override bool Remove(params OverviewTrackItem_MusicTab[] items)
        {
            if (isSearching)
                return false;

            return base.Remove(items);
        }

        protected override IEnumerable<OverviewTrackItem_MusicTab> OnConvertItems(IEnumerable<IRichViewItem> items)
        {
            return items.OfType<MediaTrack>().Select((t) => new OverviewTrackItem_MusicTab(t));
        }

        /// <summary>
        /// Server rank first, shuffle key second, int.MaxValue last. Example: x is third in the
        /// server list (index 2) and y is local-only with key 1000001, so x sorts first. A source
        /// that is not a MediaTrack keeps index -1 and sorts ahead of everything.
        /// </summary>
        int OnCompare(OverviewTrackItem_MusicTab x, OverviewTrackItem_MusicTab y)
        {
            object id1 = BuildIdentifier(x);
            object id2 = BuildIdentifier(y);

            int index1 = topHitsFromServer.IndexOf(id1);
            int index2 = topHitsFromServer.IndexOf(id2);

            if (index1 < 0)
            {
                if (x.Source is MediaTrack track1)
                {
                    if (!shuffledTracks.TryGetValue(track1, out index1))
                        index1 = int.MaxValue;
                }
            }

            if (index2 < 0)
            {
                if (y.Source is MediaTrack track2)
                {
                    if (!shuffledTracks.TryGetValue(track2, out index2))
                        index2 = int.MaxValue;
                }
            }

            return index1.CompareTo(index2);
        }

        /// <summary>
        /// Returns null when artist or title is empty, and NotNull then drops the track.
        /// </summary>
        object BuildIdentifier(jData.media.Track track)
        {
            if (string.IsNullOrEmpty(track.artist) || string.IsNullOrEmpty(track.title))
                return null;

            return IdentifierUtils.GetIdentifier(track.artist, track.title);
        }

        object BuildIdentifier(OverviewTrackItem_MusicTab track)
        {
            TrackItem trackItem = (track.Source as MediaTrack).TrackItem;

            // Both overloads go through IdentifierUtils.GetIdentifier, so a local track can equal
            // a server identifier in IndexOf; this overload uses the normalized artist name and
            // the pure title.
            return IdentifierUtils.GetIdentifier(trackItem.Artist.Entity.NormalizedName, trackItem.PureTitle);
        }
    }

    /// <summary>
    /// Keeps only groups with an artist key and wraps each one in an artist overview item.
    /// </summary>
    public class Overview_ArtistCollection
        : InOutCollection<GroupItem<MediaFileVm, ArtistVm>, OverviewArtistItem_MusicTab>
    {
        public Overview_ArtistCollection(IOutputCollection<GroupItem<MediaFileVm, ArtistVm>> parent)
            : base(parent)
        {
            InputFilter = (g) => (g as FileGroup<ArtistVm>)?.Key != null;
            Comparer = Comparer<OverviewArtistItem_MusicTab>.Create(OnCompare);
            Converter = (g) => new OverviewArtistItem_MusicTab(g as FileGroup<ArtistVm>);
            DebugName = "Overview Artists";
        }

        int OnCompare(OverviewArtistItem_MusicTab x, OverviewArtistItem_MusicTab y)
        {
            // Negated, so artists with more files sort first; items whose source is not an artist
            // group count as 0.
            return -ComparerHelper.CompareDefaultFirst(x, y, (i) => (i.Source as FileGroup<ArtistVm>)?.CountInfo.Count ?? 0, 0);
        }
    }

    public class Overview_AlbumCollection
       : InOutCollection<GroupItem<MediaFileVm, AlbumVm>, OverviewAlbumItem_MusicTab>
    {
        public Overview_AlbumCollection(GroupedFilesCollection<AlbumVm> parent)
            : base(parent)
        {
            InputFilter = (g) => g.IsNormalItem;
            Converter = (g) => new OverviewAlbumItem_MusicTab(g as AlbumFileGroup);
            // Albums keep the order of their group in the parent collection; an index of -1,
            // meaning the group was not found, is passed as the default.
            Comparer = Comparer<OverviewAlbumItem_MusicTab>.Create((x, y) => ComparerHelper.CompareDefaultLast(x, y, (i) => parent.IndexOf(i.AlbumGroup), -1));
            DebugName = "Overview Albums";
        }
    }

    /// <summary>
    /// Filters the selected artists' files down to the expanded album and mirrors the base
    /// observable list into OverviewItems as overview track items.
    /// </summary>
    public class Overview_ExpandedAlbumTracks : TrackRichView
    {
        /// <summary>
        /// Placeholder for "no album expanded"; the input filter compares by reference, so only
        /// files whose Album is this instance match.
        /// </summary>
        static readonly AlbumVm nullAlbum = new AlbumVm(new Model.Album(NormalizedString.Empty, NormalizedString.Empty));
        AlbumVm expandedAlbum = nullAlbum;

        public ObservableList<OverviewTrackItem_MusicTab> OverviewItems { get; } = new ObservableList<OverviewTrackItem_MusicTab>();

        public Overview_ExpandedAlbumTracks(MusicTabVm musicTabVm)
            : base(musicTabVm.SelectedArtistsView, DuplicatesConfig.MusicDuplicates)
        {
            InputFilter = (f) => f.Album == expandedAlbum;
            DebugName = "Overview ExpandedAlbumTracks";
            GroupType = TrackGroup.ArtistAlbum;
            AlbumComparer = musicTabVm.Sort.AlbumArtistComparer;
            ObservableList.CollectionChanged += (s, e) => OnObservableListChanged(e);
        }

        public AlbumVm ExpandedAlbum
        {
            get
            {
                return expandedAlbum;
            }
            set
            {
                // Null maps to the placeholder, and every assignment, even of the same album,
                // rebuilds the view.
                expandedAlbum = value ?? nullAlbum;
                this.ResetAndUpdate();
            }
        }

        protected override IEnumerable<MediaFileVm> OnFilterInputItems(IEnumerable<MediaFileVm> items)
        {
            if (expandedAlbum == null)
                return new List<MediaFileVm>();
            return base.OnFilterInputItems(items);
        }

        void OnObservableListChanged(NotifyCollectionChangedEventArgs e)
        {
            var items = OverviewItems;
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    // Indexes are shifted by one: base index i maps to OverviewItems index i-1, so
                    // base index 0 has no counterpart. Example: items added at base index 3 are
                    // inserted at 2. Adds at index 0 or at an unknown index fall through to the
                    // full rebuild.
                    if (e.NewItems != null && e.NewStartingIndex >= 1)
                    {
                        items.InsertRange(e.NewStartingIndex - 1, e.NewItems.OfType<MediaTrack>().Select((t) => new OverviewTrackItem_MusicTab(t)));
                        return;
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    if (e.OldItems == null)
                        return;
                    if (e.OldStartingIndex >= 1)
                    {
                        items.RemoveRange(e.OldStartingIndex - 1, e.OldItems.Count);
                        return;
                    }
                    // With no usable start index, each removed track is removed by matching
                    // Source.
                    e.OldItems.OfType<MediaTrack>().ForEach((t) => items.RemoveWhere((ot) => ot.Source == t));
                    return;
            }

            // Reset, move, replace and any add not handled above rebuild OverviewItems from all
            // media tracks in the base list.
            items.SetAll(ObservableList.OfType<MediaTrack>().Select((t) => new OverviewTrackItem_MusicTab(t)));
        }
    }
}
