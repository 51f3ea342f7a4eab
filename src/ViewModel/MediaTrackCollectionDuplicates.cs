/*
 * Groups media files by the key DuplicatesConfig computes, one TrackItem per key. AddFiles and
 * RemoveFiles only change membership under the lock and collect the items they touched.
 * RebuildAndReport then recreates those items' tracks and raises one event listing the old tracks
 * as removed and the new ones as added. Items left without files are dropped, and all state shares
 * SyncRoot with the base class.
 */
using System.Collections.Generic;
using System.Linq;

namespace MediaManager.ViewModel
{
    /// <summary>
    /// The tracks made from a set of media files, where the versions of one song (after the
    /// duplicates config) become one song with one track. When a song gains or loses a version
    /// its tracks are rebuilt, reported as the old tracks removed and the new ones added.
    /// </summary>
    public class MediaTrackCollectionDuplicates : MediaTrackCollection
    {
        /// <summary>
        /// items holds the TrackItem of each duplicates key, and itemOfFile holds the item each
        /// file was placed in; the two must stay in step.
        /// </summary>
        private readonly Dictionary<object, TrackItem> items = new Dictionary<object, TrackItem>();
        private readonly Dictionary<MediaFileVm, TrackItem> itemOfFile = new Dictionary<MediaFileVm, TrackItem>();

        public MediaTrackCollectionDuplicates(DuplicatesConfig duplicates)
        {
            Duplicates = duplicates;
        }

        public DuplicatesConfig Duplicates { get; }

        public override void AddFiles(IEnumerable<MediaFileVm> files)
        {
            // Identity comparison makes an item touched by several files of one call rebuild only
            // once, whatever equality TrackItem defines.
            var changedItems = new HashSet<TrackItem>(new ReferenceComparer());
            lock (SyncRoot)
            {
                // Files already placed are skipped; because the filter is lazy, a repeat within
                // the same call is skipped too.
                foreach (var file in files.Where(f => f != null && !itemOfFile.ContainsKey(f)))
                {
                    var key = Duplicates.GetDuplicatesKey(file);
                    if (!items.TryGetValue(key, out var item))
                        items[key] = item = new TrackItem(key);
                    item.AddFile(file);
                    itemOfFile[file] = item;
                    changedItems.Add(item);
                }
            }
            RebuildAndReport(changedItems);
        }

        public override void RemoveFiles(IEnumerable<MediaFileVm> files)
        {
            var changedItems = new HashSet<TrackItem>(new ReferenceComparer());
            lock (SyncRoot)
            {
                foreach (var file in files.Where(f => f != null))
                {
                    // The item comes from itemOfFile, not from a new key, so removal finds the
                    // item the file was added to even if the key computed now would differ.
                    if (!itemOfFile.TryGetValue(file, out var item))
                        continue;
                    itemOfFile.Remove(file);
                    item.RemoveFile(file);
                    changedItems.Add(item);
                }
            }
            RebuildAndReport(changedItems);
        }

        public override void Clear()
        {
            List<MediaTrack> oldTracks;
            lock (SyncRoot)
            {
                // Every track of every item is reported removed.
                oldTracks = items.Values.SelectMany(i => i.Tracks).ToList();
                items.Clear();
                itemOfFile.Clear();
            }
            OnCollectionChanged(null, oldTracks);
        }

        public override IEnumerator<MediaTrack> GetEnumerator()
        {
            lock (SyncRoot)
            {
                return items.Values.SelectMany(i => i.Tracks).ToList().GetEnumerator();
            }
        }

        /// <summary>
        /// Example: adding A to the item holding only B reports that item's previous tracks as
        /// removed and its recreated tracks as added. Removing A and B in one call empties the
        /// item, so its tracks are only reported removed and its key is dropped.
        /// </summary>
        private void RebuildAndReport(ICollection<TrackItem> changedItems)
        {
            var oldTracks = new List<MediaTrack>();
            var newTracks = new List<MediaTrack>();
            lock (SyncRoot)
            {
                foreach (var item in changedItems)
                {
                    // Taken before RecreateTracks replaces them, so the views can drop the old
                    // rows.
                    oldTracks.AddRange(item.Tracks);
                    if (item.MediaFiles.Count == 0)
                    {
                        items.Remove(item.Key);
                        continue;
                    }
                    item.RecreateTracks();
                    newTracks.AddRange(item.Tracks);
                    // Lets bindings to the item's DuplicatesInfo see the changed set of versions.
                    item.DuplicatesInfo.NotifyChanged();
                }
            }
            OnCollectionChanged(newTracks, oldTracks);
        }

        /// <summary>
        /// Compares TrackItems by reference, with the matching identity hash code.
        /// </summary>
        private sealed class ReferenceComparer : IEqualityComparer<TrackItem>
        {
            public bool Equals(TrackItem x, TrackItem y)
            {
                return ReferenceEquals(x, y);
            }

            public int GetHashCode(TrackItem obj)
            {
                return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(obj);
            }
        }
    }
}
