namespace MediaManager.ViewModel
{
    /// <summary>
    /// The audio - video settings combo selected value
    /// </summary>
    public enum AudioVideoModes
    {
        /// <summary>
        /// All applies no audio or video filter.
        /// </summary>
        All,
        Audio,
        Video,
        Other,
    }
}
