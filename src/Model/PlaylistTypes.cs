namespace MediaManager.Model
{
    public enum PlaylistTypes
    {
        /// <summary>
        /// A list the user keeps.
        /// </summary>
        User,

        /// <summary>
        /// A list built from the collection, e.g. the best 100 tracks.
        /// </summary>
        Smart,

        /// <summary>
        /// A list made of the files of a folder.
        /// </summary>
        InPlaceFolder
    }
}
