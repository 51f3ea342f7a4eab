/*
 * Describes a long-running job over many files so it can be shown. It exposes the job and file
 * state enums, the current item and text, and running counts. It also reports failures grouped by
 * reason, the devices that were offline, and a command to retry once they connect.
 */
using System.Collections.Generic;
using System.Windows.Input;
using ManagedInterfaces;
using MediaManager.Model;

namespace MediaManager.BackgroundJobs
{
    public enum JobStates
    {
        None,
        Running,
        Done,
    }

    public enum FileStates
    {
        None,
        Scheduled,
        Running,
        Success,
        Aborted,
        Failed,
    }

    public enum FailReasons
    {
        None,
        CollectionOffline,
        MissingFile,
        FileInUse,
        TagsNotSupported,
        Other,
    }

    public interface IBackgroundJob
    {
        FileItem CurrentFileItem { get; }
        string CurrentText { get; }
        string Description { get; }
        IMoProgressItem Progress { get; }

        int FailCount { get; }
        int SkipCount { get; }
        int SuccessCount { get; }
        int FinishedCount { get; }
        int TotalCount { get; }

        bool IsVisible { get; }
        /// <summary>
        /// Each failure reason maps to the list of files that failed for it.
        /// </summary>
        Dictionary<FailReasons, List<FileItem>> Errors { get; }

        Device[] OfflineDevices { get; }
        bool IsRetryWhenConnectedRequested { get; }
        ICommand RetryWhenConnectedCommand { get; }
    }
}
