// Stand-in for the host program's post-processing queue job: the queue starts, stops and polls the jobs it is given.
namespace PostProcessing
{
    public abstract class PPQJob
    {
        public abstract JobStateType getState();

        /// <summary>
        /// Starts the job; false when it cannot start.
        /// </summary>
        public abstract bool startJob();

        public abstract bool stopJob();

        /// <summary>
        /// Fills in what the queue shows for the job.
        /// </summary>
        public abstract void getJobProgress(PPQJobProgressInfo info);
    }

    /// <summary>
    /// What the queue shows for a job: a status, a tool tip and the progress in percent.
    /// </summary>
    public class PPQJobProgressInfo
    {
        public string statusText { get; set; }
        public string tooltipText { get; set; }
        public int progress { get; set; }
    }

    public enum JobStateType
    {
        job_started,
        job_finished,
        job_failed
    }
}
