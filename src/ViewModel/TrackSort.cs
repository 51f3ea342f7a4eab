namespace MediaManager.ViewModel
{
    /// <summary>
    /// Abstract enum declaring sorting for tracks listing methods
    /// </summary>
    public enum TrackSort
	{
		/// <summary>
		/// User keeps the order set by the user.
		/// </summary>
		User,
		Track,
		Artist,
		TimeAsc,
		TimeDesc
	}
}
