/*
 * Keeps one MediaTrack per distinct non-null media file, in a dictionary guarded by SyncRoot.
 * AddFiles, RemoveFiles and Clear change the dictionary under the lock and collect the affected
 * tracks. They raise CollectionChanged only after the lock is released, and enumeration works on a
 * copy taken under the lock.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace MediaManager.ViewModel
{
    /// <summary>
    /// The tracks made from a set of media files, one track per file. Every change is reported
    /// through <see cref="CollectionChanged"/>.
    /// </summary>
    public class MediaTrackCollection : IEnumerable<MediaTrack>
    {
        private readonly Dictionary<MediaFileVm, MediaTrack> tracks = new Dictionary<MediaFileVm, MediaTrack>();

        protected readonly object SyncRoot = new object();

        public event CollectionChangedEventHandler CollectionChanged;

        public virtual void AddFiles(IEnumerable<MediaFileVm> files)
        {
            var newTracks = new List<MediaTrack>();
            lock (SyncRoot)
            {
                // The filter runs lazily inside the loop, so a file listed twice in one call finds
                // its own earlier entry and gets a single track.
                foreach (var file in files.Where(f => f != null && !tracks.ContainsKey(f)))
                {
                    var track = new MediaTrack { MediaFile = file };
                    tracks[file] = track;
                    newTracks.Add(track);
                }
            }
            OnCollectionChanged(newTracks, null);
        }

        public virtual void RemoveFiles(IEnumerable<MediaFileVm> files)
        {
            var oldTracks = new List<MediaTrack>();
            lock (SyncRoot)
            {
                foreach (var file in files.Where(f => f != null))
                {
                    // Files without a track are skipped, so a repeated removal reports the track
                    // only once.
                    if (tracks.TryGetValue(file, out var track))
                    {
                        tracks.Remove(file);
                        oldTracks.Add(track);
                    }
                }
            }
            OnCollectionChanged(null, oldTracks);
        }

        public virtual void Clear()
        {
            MediaTrack[] oldTracks;
            lock (SyncRoot)
            {
                // Copied before clearing so the event can still report every removed track.
                oldTracks = tracks.Values.ToArray();
                tracks.Clear();
            }
            OnCollectionChanged(null, oldTracks);
        }

        /// <summary>
        /// Raised only when something changed.
        /// </summary>
        protected void OnCollectionChanged(ICollection<MediaTrack> newTracks, ICollection<MediaTrack> oldTracks)
        {
            // Null and empty lists both count as no change, so adding only files already present
            // raises nothing.
            if ((newTracks?.Count ?? 0) == 0 && (oldTracks?.Count ?? 0) == 0)
                return;
            CollectionChanged?.Invoke(this, new CollectionChangedEventArgs(newTracks, oldTracks));
        }

        public virtual IEnumerator<MediaTrack> GetEnumerator()
        {
            lock (SyncRoot)
            {
                // The enumerator runs over a snapshot, so later changes do not affect a caller
                // that is still enumerating.
                return tracks.Values.ToList().GetEnumerator();
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
