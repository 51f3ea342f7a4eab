// Stand-in for the host program's server answer to an index upload: the ids given to new tracks and the tracks it misses.
using System.Collections.Generic;

namespace jData.media
{
    public class UploadIndexResponse
    {
        public List<NewTrackId> newTracks { get; set; } = new List<NewTrackId>();
        public List<string> missingTracks { get; set; } = new List<string>();
    }

    /// <summary>
    /// The server's id for a track that was sent with a temporary id.
    /// </summary>
    public class NewTrackId
    {
        public string tempId { get; set; }
        public string trackId { get; set; }
    }
}
