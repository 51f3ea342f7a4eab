namespace MediaManager.Model
{
    /// <summary>
    /// Details of a file found or downloaded through the music search.
    /// </summary>
    public class MusicSearchInfo : MediaFileInfo
    {
        public bool IsSubjectToCopyright { get; set; }

        public bool IsCriticalCopyright { get; set; }

        /// <summary>
        /// The search result, serialized as XML.
        /// </summary>
        public string ResultXml { get; set; }

        public int SearchRating { get; set; }

        /// <summary>
        /// A video result is to be used as audio only.
        /// </summary>
        public bool InterpretAsAudio { get; set; }

        /// <summary>
        /// Name of the search plugin that found the file.
        /// </summary>
        public string PluginName { get; set; }

        /// <summary>
        /// Id of the result in its source.
        /// </summary>
        public string UniqueIdInSource { get; set; }
    }
}
