namespace MediaManager.ViewModel
{
    /// <summary>
    /// How the genre, artist and album columns of the music tab are placed.
    /// </summary>
    public enum LeftColumnsModes
    {
        HorizontalLayout,
        VerticalLayout,
        VabVisible,
    }
}
