namespace MediaManager.Model
{
    /// <summary>
    /// Asks the view to let the user pick a folder. <see cref="FolderPath"/> holds the proposed
    /// folder when sent and the picked one (or null) afterwards.
    /// </summary>
    public class BrowseFolderMessage
    {
        public string FolderPath { get; set; }
    }
}
