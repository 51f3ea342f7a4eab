namespace MediaManager.Model
{
    /// <summary>
    /// What is kept of a user playlist besides its entries: its id, name and view settings.
    /// </summary>
    public class PlaylistDescription
    {
        public string Uuid { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// How the tracks are sorted (a TrackSort value).
        /// </summary>
        public int SortBy { get; set; }

        /// <summary>
        /// How the tracks are grouped (a TrackGroup value).
        /// </summary>
        public int GroupBy { get; set; }

        public string GetUUID()
        {
            return Uuid;
        }

        public void SetUUID(string uuid)
        {
            Uuid = uuid;
        }
    }
}
