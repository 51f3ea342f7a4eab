using System.Linq;
using System.Threading;
using System.Windows.Input;
using ManagedInterfaces;
using MediaManager.Progress;

namespace MediaManager.BackgroundJobs.BackgroundJobContent
{
    /// <summary>
    /// The jobs panel: all background jobs, their joint progress and totals.
    /// </summary>
    public class BackgroundJobsVm : BindableObject
    {
        private BackgroundJobVm[] backgroundJobs = new BackgroundJobVm[0];
        private IMoProgressItem progress = new ProgressCollection { CancellationTokenSource = new CancellationTokenSource() };

        public BackgroundJobVm[] BackgroundJobs
        {
            get { return backgroundJobs; }
            set
            {
                backgroundJobs = value ?? new BackgroundJobVm[0];
                Update();
            }
        }

        /// <summary>
        /// A collection with one part for each job; replaced, with a new stop source, when the
        /// jobs are cleared.
        /// </summary>
        public IMoProgressItem Progress
        {
            get { return progress; }
            set { SetAndNotify(ref progress, value, nameof(Progress)); }
        }

        public ICommand CloseCommand { get; set; }

        public ICommand RetryWhenConnectedCommand { get; set; }

        /// <summary>
        /// True when no job has work left.
        /// </summary>
        public bool AllDone => backgroundJobs.All(j => j.JobState == JobStates.Done);

        public bool IsVisible => backgroundJobs.Any(j => j.IsVisible);

        /// <summary>
        /// True when every job with files that failed offline asked for a retry after reconnecting.
        /// </summary>
        public bool IsRetryWhenConnectedRequested
        {
            get
            {
                var offlineJobs = backgroundJobs.Where(j => j.FailOfflineCount > 0).ToList();
                return offlineJobs.Count > 0 && offlineJobs.All(j => j.IsRetryWhenConnectedRequested);
            }
        }

        public int SuccessCount => backgroundJobs.Sum(j => j.SuccessCount);

        public int FailCount => backgroundJobs.Sum(j => j.FailCount);

        public int FinishedCount => backgroundJobs.Sum(j => j.FinishedCount);

        public int TotalCount => backgroundJobs.Sum(j => j.TotalCount);

        public void Update()
        {
            NotifyAll();
        }
    }
}
