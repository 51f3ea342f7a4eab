namespace MediaManager.Controls.TagDialog
{
    /// <summary>
    /// Tags entered for a captured recording.
    /// </summary>
    public class TagsInformation
    {
        public string Artist { get; set; }

        public string Album { get; set; }

        public string Title { get; set; }
    }
}
