/*
 * Runs import jobs one after another: any thread may enqueue, while one background loop drains the
 * concurrent queue completely, then waits 50 ms before checking again.
 */
using System.Collections.Concurrent;
using System.Threading.Tasks;

namespace MediaManager.Jobs
{
  internal class JobsQueue
  {
    private readonly ConcurrentQueue<ImportTormeraFileJob> queue = new ConcurrentQueue<ImportTormeraFileJob>();

    public JobsQueue()
    {
      new Task(RunContinuously, TaskCreationOptions.LongRunning).Start();
    }

    private async void RunContinuously()
    {
      while (true)
      {
        // run all enqueued jobs
        while(queue.TryDequeue(out var job))
          job.Run();

        // nothing to do... just wait
        await Task.Delay(50);
      }
    }

    public void ImportTormeraFile(ImportTormeraFileJob job)
    {
      queue.Enqueue(job);
    }
  }
}
