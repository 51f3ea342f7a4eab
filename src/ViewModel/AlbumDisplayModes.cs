namespace MediaManager.ViewModel
{
    /// <summary>
    /// How the album column of the music tab shows its items: as a list or as a combo box.
    /// </summary>
    public enum AlbumDisplayModes
    {
        List,
        ComboBox,
    }
}
