namespace MediaManager.ViewModel
{
    /// <summary>
    /// The view a tab shows its files in. Details and DetailsView are the details lists of the
    /// music tab and of the movies/audiobooks/other tab.
    /// </summary>
    public enum ViewDisplayTypes
    {
        Music,
        Artists,
        Files,
        Details,
        Overview,
        TopCharts,
        News,
        FilesAsDetails,
        FilesReversedReleaseDate,
        DetailsView,
    }
}
