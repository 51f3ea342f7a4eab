/*
 * Turns parent media files into a flat list in which each group item is followed by its tracks.
 * Parent additions and removals are filtered and passed to Tracks, and Tracks.CollectionChanged is
 * the handler that edits the grouped list. The group factory and the sorted groups list decide
 * which group each track joins and where that group sits. Each group sorts its own tracks with a
 * comparer chosen when the group is created. UpdateObservableList puts the fixed custom items back
 * at the end before publishing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using MediaManager.Config;
using MediaManager.ItemDisplay;
using MediaManager.SpecializedCollections;
using BelsaTra.Utils;
using Utils;

namespace MediaManager.ViewModel
{
    public class TrackRichView : InOutCollection<MediaFileVm, IRichViewItem>
    {
        /// <summary>
        /// CreateGroupFactory runs before Tracks exists, so the first factory is built for the
        /// default GroupType.
        /// </summary>
        public TrackRichView([NotNull] IOutputCollection<MediaFileVm> parent, DuplicatesConfig duplicates)
            : base(parent, true)
        {
            CreateGroupFactory();

            Messenger.Default.Register<TrackItem>(this, TrackItem.DuplicatesModeToken, OnEditDuplicates);
            if (duplicates == null)
                Tracks = new MediaTrackCollection();
            else
            {
                Tracks = new MediaTrackCollectionDuplicates(duplicates);
                // Only a message carrying this view's own DuplicatesConfig instance triggers a
                // full reset; messages for other configs are ignored.
                Messenger.Default.Register<DuplicatesConfig>(this,
                    d =>
                    {
                        if (d == (Tracks as MediaTrackCollectionDuplicates)?.Duplicates)
                            this.ResetAndUpdate();
                    });
            }

            // The view changes only through this handler; OnParentAdded and OnParentRemoved just
            // feed Tracks.
            Tracks.CollectionChanged += (s, e) => OnTracksCollectionChanged(e);
        }

        public MediaTrackCollection Tracks { get; }

        /// <summary>
        /// Yields the MediaTrack entries of the view in view order, leaving out entries of other
        /// types.
        /// </summary>
        public IEnumerable<MediaTrack> MediaTracks => this.OfType<MediaTrack>();

        /// <summary>
        /// AllowDuplicates is false, so a group already in the list is not added twice; its
        /// Comparer is swapped by OnCreateGroupFactory.
        /// </summary>
        private readonly SortedList<GroupRichItem> groups =
            new SortedList<GroupRichItem>()
                {
                    AllowDuplicates = false,
                };

        #region general comparers

        /// <summary>
        /// Read at compare time by CompareDuplicateTracks, so a new value affects the next sort.
        /// </summary>
        internal Comparer<TrackItem> TrackItemComparer { get; set; }

        internal virtual Comparer<MediaTrack> MediaTrackComparer { get; set; }
        /// <summary>
        /// Read only in CreateComparer, so changing it affects only groups created afterwards.
        /// </summary>
        internal bool ForceMediaTrackComparer { get; set; }

        private IComparer<ArtistVm> artistComparer = ArtistVm.DefaultComparer;
        /// <summary>
        /// The group comparer lambda reads the artistComparer field on each comparison, so a new
        /// value needs only a re-sort and a rebuild, not a new factory.
        /// </summary>
        public IComparer<ArtistVm> ArtistComparer
        {
            get { return artistComparer; }
            set
            {
                if (artistComparer == value)
                    return;
                artistComparer = value;
                ResortGroups();
            }
        }

        private IComparer<AlbumVm> albumComparer;

        public IComparer<AlbumVm> AlbumComparer
        {
            get { return albumComparer; }
            set
            {
                if (albumComparer == value)
                    return;
                albumComparer = value;
                ResortGroups();
            }
        }

        #endregion
        #region Groups

        private TrackGroup groupType;
        public TrackGroup GroupType
        {
            get { return groupType; }
            set
            {
                if (groupType == value)
                    return;
                groupType = value;
                // A new factory also replaces groups.Comparer, and the reset regroups every track
                // from scratch.
                CreateGroupFactory();
                this.ResetAndUpdate();
            }
        }

        private GroupRichItemFactory groupFactory;

        /// <summary>
        /// The old factory is unhooked before it is replaced, so its GroupItemCreated events no
        /// longer reach this view.
        /// </summary>
        private void CreateGroupFactory()
        {
            var newGroupFactory = OnCreateGroupFactory();
            if (groupFactory != null)
                groupFactory.GroupItemCreated -= GroupFactory_GroupItemCreated;
            groupFactory = newGroupFactory;
            if (newGroupFactory != null)
                newGroupFactory.GroupItemCreated += GroupFactory_GroupItemCreated;
        }

        internal virtual GroupRichItemFactory OnCreateGroupFactory()
        {
            GroupRichItemFactory factory;
            switch (groupType)
            {
                case TrackGroup.Artist:
                    // A null artistComparer, or a group that is not an ArtistGroupRichItem, yields
                    // 0, which leaves that pair in its current order.
                    groups.Comparer = Comparer<GroupRichItem>.Create((x, y) => artistComparer?.Compare(((x as ArtistGroupRichItem)?.Artist), ((y as ArtistGroupRichItem)?.Artist)) ?? 0);
                    factory = new ArtistGroupRichItemFactory();
                    break;
                case TrackGroup.ArtistAlbum:
                    groups.Comparer = Comparer<GroupRichItem>.Create((x, y) => albumComparer?.Compare(((x as AlbumGroupRichItem)?.Album), ((y as AlbumGroupRichItem)?.Album)) ?? 0);
                    factory = new AlbumGroupRichItemFactory();
                    break;
                case TrackGroup.None:
                default:
                    // A null comparer leaves the group order as the list keeps it.
                    factory = new NullGroupRichItemFactory();
                    groups.Comparer = null;
                    break;
            }
            return factory;
        }
        void GroupFactory_GroupItemCreated(object sender, GroupRichItem groupItem)
        {
            OnGroupItemCreated(groupItem);
        }

        /// <summary>
        /// Each new group gets its track comparer here, so CreateComparer's choice holds for that
        /// group's lifetime.
        /// </summary>
        protected virtual void OnGroupItemCreated(GroupRichItem groupItem)
        {
            groupItem.Tracks.Comparer = CreateComparer();
        }

        #endregion

        public override void OnParentAdded(MediaFileVm[] items)
        {
            // A hidden view ignores parent changes; OnReset re-reads ParentItems.
            if (!IsVisible) return;
            using (new ScopedTraceMediaManager($"OnFilterInputItems ({items.Length} items)"))
            {
                items = OnFilterInputItems(items).ToArray();
            }

            if (items.Length == 0)
                return;

            Tracks.AddFiles(items);
        }

        public override void OnParentRemoved(MediaFileVm[] items)
        {
            if (!IsVisible || items.Length == 0)
                return;

            Tracks.RemoveFiles(items);
        }

        public override void Clear()
        {
            base.Clear();
            groupFactory.Clear();
            groups.Clear();
            Tracks.Clear();
        }

        protected override void OnReset()
        {
            Clear();
            // OnParentAdded applies OnFilterInputItems once more to the already filtered items.
            OnParentAdded(OnFilterInputItems(ParentItems).ToArray());
        }

        protected virtual void AddTracks(MediaTrack[] tracks)
        {
            using (new ScopedTraceMediaManager($"AddTracks ({tracks.Length} tracks)"))
            {
                // Tracks are bucketed by group; GetAndCacheGroup returns the cached group or
                // creates one, which raises GroupItemCreated.
                List<IGrouping<GroupRichItem, MediaTrack>> tempCollection = tracks.OfType<MediaTrack>().GroupBy(groupFactory.GetAndCacheGroup).ToList();

                // An empty view or more than 20 tracks rebuilds the whole list, instead of paying
                // for a remove and insert per group.
                if (Count == 0 || tracks.Length > 20)
                {
                    List<GroupRichItem> result = tempCollection.Select(g => g.Key).ToList();
                    groups.AddRange(result);
                    tempCollection.ForEach(g => { g.Key.AddTracks(g); });
                    ResetRichItems();
                }
                else
                {
                    foreach (var group in tempCollection)
                    {
                        GroupRichItem oGroup = group.Key;

                        // The old count is taken before AddTracks, so the old block of tracks can
                        // be removed from the view.
                        int numTracksPreviously = oGroup.Tracks.Count;

                        oGroup.AddTracks(group);

                        int index = FindGroupIndex(oGroup);
                        // For an existing group the whole track block is replaced, because new
                        // tracks can sort between old ones. Example: a header at 4 with 2 tracks,
                        // plus 1 new track, removes items 5 and 6 and inserts 3 tracks at 5.
                        if (index >= 0)
                        {
                            //remove the previous tracks from the view
                            Remove(this.Skip(index + 1).Take(numTracksPreviously).ToArray());

                            //add the new tracks to the view
                            Insert(index + 1, oGroup.Tracks.OfType<IRichViewItem>().ToArray());
                        }
                        else
                        {
                            // Example: with view [A, a1, a2, C, c1] and new group B,
                            // FindGroupIndex returns ~3, so the header and its tracks go in at 3,
                            // before C.
                            index = ~index;

                            var rangeToAdd = new List<IRichViewItem>() { oGroup };
                            rangeToAdd.AddRange(oGroup.Tracks.OfType<IRichViewItem>());

                            Insert(index, rangeToAdd.ToArray());
                            // B is added to groups only after inserting, because FindGroupIndex
                            // needs it missing from groups to find the insertion point.
                            groups.Add(oGroup);
                        }
                    }
                }

                CalculatePreviousItemsCount();
            }
        }

        protected virtual void RemoveTracks(MediaTrack[] tracks)
        {
            if (tracks.Length == 0) return;
            using (new ScopedTraceMediaManager($"RemoveTracks {tracks.Length}"))
            {
                // Tracks whose group is not cached get a null key and are dropped.
                List<IGrouping<GroupRichItem, MediaTrack>> tempCollection = tracks.GroupBy(groupFactory.GetExistingGroup).Where(g => g.Key != null).ToList();
                if (tracks.Length > 20)
                {
                    tempCollection.ForEach(g => { g.Key.RemoveTracks(g); });
                    // Any group left empty, whether touched now or not, leaves both the cache and
                    // the list.
                    List<GroupRichItem> result = groups.Where(a => a.Tracks.Count == 0).ToList();
                    result.ForEach(groupFactory.RemoveGroupFromCache);
                    groups.RemoveRange(result);
                    ResetRichItems();
                }
                else
                {
                    //reverse the order of tempCollection (later items will be removed first to make things more easily for sync)
                    tempCollection.Reverse();

                    foreach (var group in tempCollection)
                    {
                        GroupRichItem oGroup = group.Key;

                        // The group's position is looked up fresh for each group, because earlier
                        // removals shift the view.
                        int groupIndex = IndexOf(oGroup);
                        if (groupIndex >= 0)
                        {
                            foreach (MediaTrack track in group)
                            {
                                int trackIndex = oGroup.RemoveTrack(track);
                                if (trackIndex >= 0)
                                {
                                    // RemoveTrack returns the position inside the group, so the
                                    // view position follows the header. Example: a header at 3 and
                                    // track position 0 give view index 4.
                                    trackIndex = groupIndex + 1 /*skip the group item*/+ trackIndex;
                                    if (trackIndex >= 0 && trackIndex < Count)
                                        RemoveAt(trackIndex);
                                    else
                                    {
                                        //this is very strange, try indexOf anyway
                                        trackIndex = IndexOf(track);
                                        if (trackIndex >= 0 && trackIndex < Count)
                                            RemoveAt(trackIndex);
                                    }
                                }
                            }

                            //remove group from view if there aren't any tracks
                            if (oGroup.Tracks.Count == 0)
                            {
                                // The header is removed by index; its own index is unchanged
                                // because only items after it were removed.
                                RemoveAt(groupIndex);
                                groupFactory.RemoveGroupFromCache(oGroup);
                                groups.Remove(oGroup);
                            }
                        }
                    }
                }

                CalculatePreviousItemsCount();
            }
        }

        /// <summary>
        /// Rebuilds the view from groups in their sorted order, each header followed by its tracks.
        /// </summary>
        private void ResetRichItems()
        {
            if (groups.Count == 0)
            {
                base.Clear();
                return;
            }

            // The capacity is one slot per header plus every track.
            List<IRichViewItem> newCollection = new List<IRichViewItem>(groups.Count + groups.Sum(a => a.Tracks.Count));

            foreach (GroupRichItem artistItem in groups)
            {
                newCollection.Add(artistItem);
                newCollection.AddRange(artistItem.Tracks.OfType<IRichViewItem>());
            }

            // Add goes through the override, so OnFilterOutputItems applies to the rebuilt list.
            base.Clear();
            Add(newCollection.ToArray());
        }

        public override void Add(params IRichViewItem[] items)
        {
            base.Add(OnFilterOutputItems(items).ToArray());
        }

        public override void Insert(int index, params IRichViewItem[] items)
        {
            base.Insert(index, OnFilterOutputItems(items).ToArray());
        }

        /// <summary>
        /// Items are filtered before removal, just as they are before adding.
        /// </summary>
        public override bool Remove(params IRichViewItem[] items)
        {
            return base.Remove(OnFilterOutputItems(items).ToArray());
        }

        protected virtual void OnTracksCollectionChanged(CollectionChangedEventArgs e)
        {
            // Removals run before additions, so the add pass sees groups already emptied and the
            // view already trimmed.
            RemoveTracks(e.OldTracks.ToArray());
            AddTracks(e.NewTracks.ToArray());
        }

        #region Resorting

        /// <summary>
        /// Re-sorts the tracks inside every group and keeps the group order, then rebuilds and
        /// publishes.
        /// </summary>
        internal void Resort()
        {
            groups.ForEach(g => { g.Tracks.Sort(); });
            ResetRichItems();
            this.SafeUpdateObservableList();
        }

        /// <summary>
        /// Sorts groups with groups.Comparer, then rebuilds and publishes.
        /// </summary>
        internal void ResortGroups()
        {
            groups.Sort();
            ResetRichItems();
            this.SafeUpdateObservableList();
        }

        #endregion

        #region Helper methods

        /// <summary>
        /// Returns negative (two's complement) index if group is not found
        /// </summary>
        private int FindGroupIndex(GroupRichItem groupRichItem)
        {
            // A negative result from groups.IndexOf is treated as the complement of the insertion
            // point. Example: groups [A, C] and missing B give ~1, and C's view index 3 is
            // returned as ~3.
            int index = groups.IndexOf(groupRichItem);
            if (index >= 0)
                return IndexOf(groupRichItem);

            index = ~index;
            // A group that sorts past the last one goes at the end of the view, so ~Count is
            // returned.
            if (index == groups.Count)
                return ~Count;

            return ~IndexOf(groups[index]);
        }

        /// <summary>
        /// Handles the duplicates-mode message for a track item by swapping its entries in the
        /// view, and in its group, for its current Tracks.
        /// </summary>
        private void OnEditDuplicates(TrackItem trackItem)
        {
            //find index of item
            int index = this.FindIndex(t => Equals((t as MediaTrack)?.TrackItem, trackItem));
            if (index < 0)
                return;

            // An equal but distinct instance is found in the view. The incoming item is dropped if
            // it is in edit mode; otherwise the view's instance rebuilds its tracks and is used.
            if (((MediaTrack) this[index]).TrackItem != trackItem)
            {
                if (trackItem.IsInEditDuplicatesMode)
                    return;
                trackItem = ((MediaTrack) this[index]).TrackItem;
                trackItem.RecreateTracks();
            }
            // The replacement tracks go in at the position of the first old entry.
            RemoveAll(t => (t as MediaTrack)?.TrackItem == trackItem);
            this.Insert(index, trackItem.Tracks.ToArray());

            var group = groups.FirstOrDefault(g => g.Tracks.Any(t => t.TrackItem == trackItem));
            group?.Tracks.RemoveAll(t => t.TrackItem == trackItem);
            // The new tracks are appended to the group without re-sorting.
            group?.Tracks.AddRange(trackItem.Tracks.ToArray());

            UpdateObservableList();
        }

        private void CalculatePreviousItemsCount()
        {
            CalculatePreviousItemsCountInternal();
        }

        /// <summary>
        /// Each group records the track count of the group before it; the first gets -1. Example:
        /// groups with 3 and 5 tracks give -1 and 3.
        /// </summary>
        private void CalculatePreviousItemsCountInternal()
        {
            if (groups.Count == 0)
                return;

            groups[0].PreviousGroupCount = -1;
            for (int i = 1; i < groups.Count; i++)
            {
                groups[i].PreviousGroupCount = groups[i - 1].Tracks.Count;
            }
        }

        private Comparer<MediaTrack> CreateComparer()
        {
            // Normal ordering is used unless Tracks is the duplicates collection;
            // ForceMediaTrackComparer selects it even then.
            if (!(Tracks is MediaTrackCollectionDuplicates) || ForceMediaTrackComparer)
                return Comparer<MediaTrack>.Create(CompareNormalTracks);
            else
                return Comparer<MediaTrack>.Create(CompareDuplicateTracks);
        }

        private int CompareDuplicateTracks(MediaTrack x, MediaTrack y)
        {
            // TrackItemComparer wins if set. Otherwise x's TrackItem decides, or y's result
            // negated when x has none; two null TrackItems give 0.
            int result = TrackItemComparer?.Compare(x.TrackItem, y.TrackItem) ?? x.TrackItem?.CompareTo(y.TrackItem) ?? -(y.TrackItem?.CompareTo(x.TrackItem) ?? 0);
            if (result != 0)
                return result;
            // Ties go to x's TrackItem, or to a MediaFile comparison when x has no TrackItem.
            return x.TrackItem != null ? x.TrackItem.CompareMediaTracks(x, y) : TrackItem.CompareMediaFiles(x.MediaFile, y.MediaFile);
        }

        private int CompareNormalTracks(MediaTrack x, MediaTrack y)
        {
            // Without MediaTrackComparer all tracks compare equal.
            return MediaTrackComparer?.Compare(x, y) ?? 0;
        }
        #endregion

        private ICustomRichViewItem[] customRichItems = new ICustomRichViewItem[0];
        /// <summary>
        /// The items are copied now but appear only at the next UpdateObservableList.
        /// </summary>
        public void SetFixedItemsAddedAtTheEnd(IEnumerable<ICustomRichViewItem> customRichItems)
        {
            this.customRichItems = customRichItems.ToArray();
        }

        /// <summary>
        /// Strips every custom item and appends the configured ones with base.Add, which skips the
        /// output filter. The first one gets the last group's track count, or -1 with no groups.
        /// </summary>
        private void ReAddCustomRichItems()
        {
            //remove the groups we'll add onto the end
            RemoveAll(i => i is ICustomRichViewItem);

            if (customRichItems.Length > 0)
            {
                IRichViewItem[] items = customRichItems;
                base.Add(items);
                customRichItems[0].PreviousGroupCount = groups.LastOrDefault()?.Tracks.Count ?? -1;
            }
        }

        public override void UpdateObservableList()
        {
            // Custom items go back at the end before the base publishes the list.
            ReAddCustomRichItems();
            base.UpdateObservableList();
        }

    }

    /// <summary>
    /// A MediaTrack subtype that adds nothing beyond the base, so it can be told apart only by its
    /// type.
    /// </summary>
    public class TrackItem_Header : MediaTrack
    {
        internal TrackItem_Header(TrackItem trackItem) : base(trackItem)
        {
        }
    }

    /// <summary>
    /// A MediaTrack subtype that adds nothing beyond the base; its internal constructor takes only
    /// the TrackItem.
    /// </summary>
    public class TrackItem_CloseButton : MediaTrack
    {
        internal TrackItem_CloseButton(TrackItem trackItem) : base(trackItem)
        {
        }
    }

    /// <summary>
    /// A MediaTrack subtype that adds nothing beyond the base; only code in this assembly can
    /// create it.
    /// </summary>
    public class TrackItem_HashGroupSeparator : MediaTrack
    {
        internal TrackItem_HashGroupSeparator(TrackItem trackItem) : base(trackItem)
        {
        }
    }
}
