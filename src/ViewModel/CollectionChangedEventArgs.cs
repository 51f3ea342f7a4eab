using System;
using System.Collections.Generic;

namespace MediaManager.ViewModel
{
    /// <summary>
    /// Describes a change of a track collection: the tracks that left it and the tracks that came
    /// in. A track that was rebuilt appears in both lists.
    /// </summary>
    public class CollectionChangedEventArgs : EventArgs
    {
        public CollectionChangedEventArgs(IEnumerable<MediaTrack> newTracks, IEnumerable<MediaTrack> oldTracks)
        {
            NewTracks = newTracks ?? new MediaTrack[0];
            OldTracks = oldTracks ?? new MediaTrack[0];
        }

        /// <summary>
        /// Tracks added to the collection.
        /// </summary>
        public IEnumerable<MediaTrack> NewTracks { get; }

        /// <summary>
        /// Tracks removed from the collection.
        /// </summary>
        public IEnumerable<MediaTrack> OldTracks { get; }
    }
}
