/*
 * Shows one BackgroundJob in the jobs panel. The job builds this object in its constructor and
 * calls Update under its own lock after every change. Update takes a copy of the job's files and
 * recounts everything from it. While the job runs, it sets CurrentFileItem and CurrentText and
 * reports offline devices through AddOfflineDevice. The retry flag also steers the job itself:
 * AddNewFiles and CleanUp keep or take back files that failed offline only while it is set.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using ManagedInterfaces;
using MediaManager.Model;
using MediaManager.Progress;

namespace MediaManager.BackgroundJobs
{
    /// <summary>
    /// What the jobs panel shows of one background job; the counts are taken from the job's files
    /// on each Update.
    /// </summary>
    public class BackgroundJobVm : BindableObject, IBackgroundJob
    {
        private readonly BackgroundJob job;
        /// <summary>
        /// Both AddOfflineDevice and OfflineDevices lock this list, and the getter hands out a
        /// copy. Devices are added here but never removed.
        /// </summary>
        private readonly List<Device> offlineDevices = new List<Device>();
        private FileItem currentFileItem;
        private string currentText;
        private bool isVisible;
        private bool isRetryWhenConnectedRequested;

        public BackgroundJobVm(BackgroundJob job)
        {
            this.job = job;
            Progress = new ProgressCollection();
            // The command can run only while no retry was requested and some file failed offline.
            // FailOfflineCount changes only in Update, so the command's state follows the last
            // Update.
            RetryWhenConnectedCommand = new RelayCommand(() => MoManager.Instance.BackgroundJobs.ShowRetryWhenConnectedDialog(job), () => !IsRetryWhenConnectedRequested && FailOfflineCount > 0);
        }

        public FileItem CurrentFileItem
        {
            get { return currentFileItem; }
            set { SetAndNotify(ref currentFileItem, value, nameof(CurrentFileItem)); }
        }

        public string CurrentText
        {
            get { return currentText; }
            set { SetAndNotify(ref currentText, value, nameof(CurrentText)); }
        }

        public string Description => job.Description;

        /// <summary>
        /// A collection with one part for each file of the job.
        /// </summary>
        public IMoProgressItem Progress { get; }

        public int FailCount { get; private set; }

        /// <summary>
        /// Failed files whose device was offline.
        /// </summary>
        public int FailOfflineCount { get; private set; }

        /// <summary>
        /// Files given up without being done.
        /// </summary>
        public int SkipCount { get; private set; }

        public int SuccessCount { get; private set; }

        public int FinishedCount { get; private set; }

        public int TotalCount { get; private set; }

        public JobStates JobState { get; private set; }

        public bool IsVisible
        {
            get { return isVisible; }
            set { SetAndNotify(ref isVisible, value, nameof(IsVisible)); }
        }

        /// <summary>
        /// Replaced as a whole on each Update. Only failed files are grouped here, keyed by their
        /// fail reason.
        /// </summary>
        public Dictionary<FailReasons, List<FileItem>> Errors { get; private set; } = new Dictionary<FailReasons, List<FileItem>>();

        public Device[] OfflineDevices
        {
            get
            {
                lock (offlineDevices)
                {
                    return offlineDevices.ToArray();
                }
            }
        }

        /// <summary>
        /// BackgroundJob.AddNewFiles and CleanUp read this flag, so setting it decides whether
        /// offline failures keep their state and are retaken.
        /// </summary>
        public bool IsRetryWhenConnectedRequested
        {
            get { return isRetryWhenConnectedRequested; }
            set { SetAndNotify(ref isRetryWhenConnectedRequested, value, nameof(IsRetryWhenConnectedRequested)); }
        }

        public ICommand RetryWhenConnectedCommand { get; }

        public void AddOfflineDevice(Device device)
        {
            lock (offlineDevices)
            {
                if (device != null && !offlineDevices.Contains(device))
                {
                    offlineDevices.Add(device);
                }
            }
        }

        /// <summary>
        /// Recomputes the counts, the errors and the job state from the job's files.
        /// </summary>
        public void Update()
        {
            // FileItems copies the list under the job's lock, so all the counts below come from
            // one consistent snapshot.
            var items = job.FileItems.ToList();

            TotalCount = items.Count;
            SuccessCount = items.Count(i => i.State == FileStates.Success);
            FailCount = items.Count(i => i.State == FileStates.Failed);
            FailOfflineCount = items.Count(i => i.State == FileStates.Failed && i.FailReason == FailReasons.CollectionOffline);
            SkipCount = items.Count(i => i.State == FileStates.Aborted);
            FinishedCount = items.Count(i => i.IsFinished);
            Errors = items.Where(i => i.State == FileStates.Failed)
                          .GroupBy(i => i.FailReason)
                          .ToDictionary(g => g.Key, g => g.ToList());

            // A job with no files counts as Done, and one whose files are all still scheduled
            // counts as None. Example: with 3 files of which IsFinished holds for 2, the job is
            // Running; once all 3 are finished, it is Done.
            if (items.Count == 0 || items.All(i => i.State == FileStates.Scheduled))
            {
                JobState = items.Count == 0 ? JobStates.Done : JobStates.None;
            }
            else
            {
                JobState = FinishedCount == TotalCount ? JobStates.Done : JobStates.Running;
            }

            // This also holds with zero files (0 == 0), so an empty job clears its current file as
            // well.
            if (FinishedCount == TotalCount)
            {
                CurrentFileItem = null;
            }

            NotifyAll();
        }

        public override string ToString()
        {
            return $"{Description}: {FinishedCount}/{TotalCount}";
        }
    }
}
