// Stand-in for the host program's movie tagging parameters and radio station display.
using MediaManager.ViewModel;

namespace MOP
{
    /// <summary>
    /// What the host's movie tagger is given: the file, its editable tags and how to proceed.
    /// </summary>
    public class MovieAutotaggingParams
    {
        public MovieAutotaggingParams(MediaFileVm file, MoEditableData editableData, bool autoSearch, bool canEditTags, bool isSaveTags)
        {
            File = file;
            EditableData = editableData;
            AutoSearch = autoSearch;
            CanEditTags = canEditTags;
            IsSaveTags = isSaveTags;
        }

        public MediaFileVm File { get; }
        public MoEditableData EditableData { get; }
        public bool AutoSearch { get; }
        public bool CanEditTags { get; }
        public bool IsSaveTags { get; }
    }

    public static class RadioStationsManager
    {
        /// <summary>
        /// Shows a radio station in the host's item display; there is none here, so nothing happens.
        /// </summary>
        public static void ShowStationInItemDisplay(string streamUid)
        {
        }
    }
}
