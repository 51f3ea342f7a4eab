namespace MediaManager.Model
{
    /// <summary>
    /// Asks the device watchers to ignore changes to a path for a while, for example while the
    /// module itself writes there.
    /// </summary>
    public class IgnorePathMessage
    {
        public IgnorePathMessage(string path, bool isFileName = false, int secondsToIgnore = 30)
        {
            Path = path;
            IsFileName = isFileName;
            SecondsToIgnore = secondsToIgnore;
        }

        public string Path { get; }

        /// <summary>
        /// The path names a file rather than a folder.
        /// </summary>
        public bool IsFileName { get; }

        public int SecondsToIgnore { get; }
    }
}
