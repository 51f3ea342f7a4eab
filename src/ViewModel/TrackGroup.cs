namespace MediaManager.ViewModel
{
    /// <summary>
    /// Abstract enum declaring grouping for tracks listing methods
    /// </summary>
    public enum TrackGroup
	{
		/// <summary>
		/// None lists the tracks without grouping.
		/// </summary>
		None,
		Artist,
		ArtistAlbum
	}
}
