using BelsaTra.Utils;

namespace MediaManager.ViewModel
{
    /// <summary>
    /// Abstract interface declaring a MediaTracks collection with duplicates capabilities
    /// </summary>
    public interface IMediaTrackCollectionDuplicates : ISortedList<MediaTrack>
    {
        /// <summary>
        /// The duplicate-detection settings for this sorted list.
        /// </summary>
        DuplicatesConfig Duplicates { get; }
    }
}
