// Stand-in for the host program's interface of the module's background jobs (deleting, tagging, rescanning, reordering, copying files).
using System.Collections.Generic;
using MediaManager.BackgroundJobs;
using MediaManager.Model;
using MediaManager.Reorganize;

namespace ManagedInterfaces
{
    public interface IBackgroundJobs
    {
        void AddTempState(FileBase file, TemporaryStates temporaryState);
        void AddTempState(IEnumerable<FileBase> files, TemporaryStates temporaryState);
        void DeleteFiles(params FileBase[] files);
        void SaveTags(params MediaFile[] files);
        void RescanFiles(params FileBase[] files);
        void ReorderFiles(IEnumerable<MediaFile> files, Rule rule = null);
        void CopyFiles(IEnumerable<FileBase> files, Device device, string targetFolder = null);
        void SyncSubtitle(MediaFile file);
        FileItem GetFileItem(FileBase file);
        bool CanDisableDevice(Device device);
    }
}
