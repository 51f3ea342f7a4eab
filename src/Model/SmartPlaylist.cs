namespace MediaManager.Model
{
    /// <summary>
    /// A playlist built from the collection that holds at most <see cref="Limit"/> tracks.
    /// </summary>
    public class SmartPlaylist : Playlist
    {
        public SmartPlaylist(int limit)
        {
            Limit = limit;
            Name = $"Top {limit}";
        }

        public int Limit { get; }

        public override PlaylistTypes Type => PlaylistTypes.Smart;

        public override string Uid => "smart:" + Limit;
    }
}
