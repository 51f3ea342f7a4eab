namespace MediaManager.Model
{
    /// <summary>
    /// One track of a user playlist: a file identified by its device and its id there, or, for a
    /// search result, by the result's ids.
    /// </summary>
    public class PlaylistEntry
    {
        /// <summary>
        /// MbsId of the device holding the file.
        /// </summary>
        public string DeviceId { get; set; }

        /// <summary>
        /// Id of the file on its device.
        /// </summary>
        public int LocalId { get; set; }

        public string FileHash { get; set; }

        public string PlaylistId { get; set; }

        /// <summary>
        /// Clip id of a search result; "-1" or empty when not set.
        /// </summary>
        public string MbsId { get; set; }

        /// <summary>
        /// Id of a search result; "-1" or empty when not set.
        /// </summary>
        public string SearchResultId { get; set; }
    }
}
