// Stand-in for the host program's server index of a device: tracks to insert, change and delete.
using System.Collections.Generic;

namespace jData.media
{
    public class Index
    {
        public string timeInfo { get; set; }
        public List<MediaAPIFullTrackData> insTracks { get; set; } = new List<MediaAPIFullTrackData>();
        public List<MediaAPIFullTrackData> chgTracks { get; set; } = new List<MediaAPIFullTrackData>();
        public List<MediaAPIFullTrackData> delTracks { get; set; } = new List<MediaAPIFullTrackData>();

        /// <summary>
        /// True when nothing is inserted, changed or deleted.
        /// </summary>
        public bool IsEmpty => insTracks.Count == 0 && chgTracks.Count == 0 && delTracks.Count == 0;
    }
}
