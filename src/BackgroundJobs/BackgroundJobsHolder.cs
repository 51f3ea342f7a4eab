using ManagedInterfaces;

namespace MediaManager.BackgroundJobs
{
    /// <summary>
    /// Gives the program the background jobs of the module.
    /// </summary>
    public static class BackgroundJobsHolder
    {
        public static IBackgroundJobs BackgroundJobs { get; set; }
    }
}
