/*
 * Stands in as a synchronizer for a file that is already present locally, so callers can treat it
 * like a running copy. Sizes come from the local file's length, Progress is always 1, IsRunning is
 * always false and Stop does nothing. Start, SynchronizeNow and SynchronizeAsync each raise
 * ProgressChanged and then Finished straight away, on the caller's thread.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using ManagedInterfaces;

namespace MediaManager.IO
{
    internal class MoFileSynchronizer_Finished : IMoFileSynchronizer
    {
        public MoFileSynchronizer_Finished(string localPath)
        {
            LocalPath = localPath;
            try
            {
                // If the length cannot be read, the error is logged and both sizes stay 0.
                SynchronizedBytes = TotalSize = new FileInfo(localPath).Length;
            }
            catch (Exception e)
            {
                LogHelper.Error($"Error in MoFileSynchronizer_Finished for file'{localPath}'", e);
            }
        }

        public event EventHandler Finished;
        public event EventHandler ProgressChanged;

        public double Progress { get; } = 1d;

        public long SynchronizedBytes { get; }

        public long TotalSize { get; }

        public string LocalPath { get; }

        public bool IsRunning { get; }

        public Task SynchronizeAsync()
        {
            SynchronizeInternal();
            return Task.FromResult(0);
        }

        public void SynchronizeNow()
        {
            SynchronizeInternal();
        }

        public void Start()
        {
            SynchronizeInternal();
        }

        public void Stop()
        {
        }

        private void SynchronizeInternal()
        {
            ProgressChanged?.Invoke(this, EventArgs.Empty);
            Finished?.Invoke(this, EventArgs.Empty);
        }
    }
}
