// Stand-in for the host program's interface through which it uses the module's music organizer (duplicates, tags, sessions, deleting).
using System.Collections.Generic;
using MediaManager;
using MediaManager.Controls.TagDialog;
using MediaManager.Model;

namespace TormeraComponents.MM
{
    public interface IMusicOrganizer
    {
        bool IsAnywhereEnabled { get; }
        bool IsOutdatedProtocolVersion { get; }

        void CutTrack(MediaFile file);
        bool SetReviewed(MediaFile file, bool isReviewed);
        bool Play(MediaFile file);
        List<MediaFile> GetDuplicates(string artist, string title, bool isVideo);
        MediaFile GetBestDuplicate(string artist, string title, bool isVideo);
        void SaveTagsFromCapture(MediaFile mediaFile, TagsInformation tags);

        /// <summary>
        /// Removes the files from the library; with hardDelete the files themselves are deleted by
        /// a background job, and inBackground asks nothing of the user.
        /// </summary>
        void DeleteFiles(IEnumerable<FileBase> files, bool hardDelete = false, bool inBackground = false);

        int StartTormeraSession(SourceType source, string name);
        void EndTormeraSession(int sessionId);
    }
}
