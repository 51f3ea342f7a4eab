using System.IO;
using ManagedInterfaces;
using MediaManager.Model;
using MediaManager.Progress;

namespace MediaManager.BackgroundJobs
{
    /// <summary>
    /// One file of a background job with its state, the reason it failed and its progress.
    /// </summary>
    public class FileItem : BindableObject
    {
        private FileStates state = FileStates.Scheduled;
        private FailReasons failReason;

        public FileItem(BackgroundJob job, FileBase file)
        {
            Job = job;
            File = file;
            Progress = new ProgressItem { MainText = Name };
        }

        public BackgroundJob Job { get; }

        public FileBase File { get; }

        public string Name => Path.GetFileName(File?.Path ?? "");

        public FileStates State
        {
            get { return state; }
            set { SetAndNotify(ref state, value, nameof(State), nameof(IsFinished)); }
        }

        public FailReasons FailReason
        {
            get { return failReason; }
            set { SetAndNotify(ref failReason, value, nameof(FailReason)); }
        }

        /// <summary>
        /// The message of the error that made the file fail, if any.
        /// </summary>
        public string ErrorMessage { get; set; }

        /// <summary>
        /// Progress of this file; subclasses may replace it with a collection of steps.
        /// </summary>
        public IMoProgressItem Progress { get; protected set; }

        public bool IsFinished => state == FileStates.Success || state == FileStates.Failed || state == FileStates.Aborted;

        public override string ToString()
        {
            return $"{State} {FailReason} - {File?.Path}";
        }
    }
}
