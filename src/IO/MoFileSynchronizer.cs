/*
 * Copies a model file between its own stream and a local file in the background, reporting bytes
 * done and raising Finished when done. Subclasses choose the input and output streams, so the same
 * copy loop serves both downloads and uploads. A static table tracks which synchronizer is
 * currently working on each file, so a second synchronizer for the same file first waits for the
 * running one. The copy reads fixed-size chunks until the expected size is reached. If reads keep
 * returning no data, it starts over with a single full stream copy.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using MediaManager.Config;
using MediaManager.Utils;
using ManagedInterfaces;

namespace MediaManager.IO
{
    internal abstract class MoFileSynchronizer : IMoFileSynchronizer
    {
        /// <summary>
        /// Keyed by file; an entry exists only while OnSynchronizeInternal is running its copy, and
        /// the finally block removes it even when the copy fails.
        /// </summary>
        private static readonly ConcurrentDictionary<Model.FileBase, MoFileSynchronizer> runningSynchronizers = new ConcurrentDictionary<Model.FileBase, MoFileSynchronizer>();
        protected readonly Model.FileBase file;
        private Task synchronizingTask;
        public event EventHandler Finished;
        public event EventHandler ProgressChanged;

        protected readonly CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();

        public MoFileSynchronizer(Model.FileBase file)
        {
            this.TotalSize = file.Size;
            // The default local path sits in the temp folder and is built from the device id and
            // file id plus the original extension; FileUtils.AssureValidName is applied to the id
            // part so it can be used as a file name.
            this.LocalPath = Path.Combine(MoSettings.Instance.TempFilesFolder,
                FileUtils.AssureValidName($"{file.Collection.DeviceId}-{file.Id}") + Path.GetExtension(file.Path));
            this.file = file;
        }

        public MoFileSynchronizer(string localPath, Model.FileBase file)
        {
            this.TotalSize = file.Size;
            this.LocalPath = localPath;
            this.file = file;
        }

        public string LocalPath { get; }

        public long TotalSize { get; protected set; }

        public long SynchronizedBytes { get; private set; }

        /// <summary>
        /// With a TotalSize of 0 this divides by zero in double arithmetic and gives NaN instead of
        /// throwing.
        /// </summary>
        public double Progress => (double)SynchronizedBytes / TotalSize;

        public bool IsRunning => synchronizingTask?.IsCompleted == false;

        public void Start()
        {
            // The token given to Task.Run only keeps the task from starting if it was already
            // cancelled; after that, cancellation reaches the copy through the token passed to the
            // stream calls.
            Task.Run(async () => await SynchronizeInternal(), cancellationTokenSource.Token);
        }

        public void SynchronizeNow()
        {
            // Blocks the caller until the copy ends; a failure surfaces from Wait wrapped in an
            // AggregateException.
            Task.Run(() => SynchronizeInternal()).Wait();
        }

        public Task SynchronizeAsync()
        {
            return SynchronizeInternal();
        }

        public void Stop()
        {
            LogHelper.Logger.Info($"Synchronizer for '{file.Path}' stop was requested");
            cancellationTokenSource?.Cancel();
        }

        private async Task SynchronizeInternal()
        {
            // When another synchronizer is working on the same file, its run is awaited first, so
            // two copies of one file do not overlap.
            if (runningSynchronizers.TryGetValue(file, out var otherSynchronizer) && otherSynchronizer != this)
            {
                await otherSynchronizer.SynchronizeAsync();
            }

            string path = file.Path;
            try
            {
                LogHelper.Logger.Info($"Synchronizer for '{path}' was started");
                // The call starts before the assignment, so inside OnSynchronizeInternal the field
                // still holds the previous run's task, if any.
                await (synchronizingTask = OnSynchronizeInternal());
            }
            catch (OperationCanceledException)
            {
                // Cancellation is logged and swallowed, so callers see a normal completion, and
                // Finished is not raised because OnFinished is never reached.
                LogHelper.Logger.Info($"Synchronizer for '{path}' was stopped");
            }
            catch (Exception e)
            {
                LogHelper.Logger.Error($"Synchronizer for '{path}' thrown an error", e);
                throw;
            }
        }

        private async Task OnSynchronizeInternal()
        {
            // A second call on the same instance awaits the earlier run and returns, without
            // copying again or raising Finished a second time.
            if (synchronizingTask != null)
            {
                await synchronizingTask;
                return;
            }

            runningSynchronizers[file] = this;
            try
            {
                await OnSynchronizeInternalOverride();
            }
            finally
            {
                runningSynchronizers.TryRemove(file, out _);
            }
            OnFinished();
        }

        protected virtual async Task OnSynchronizeInternalOverride()
        {
            using (Stream input = GetInputStream())
            using (Stream output = GetOutputStream())
            {
                int failCount = 0;
                byte[] buffer = new byte[81920];
                // Example: TotalSize 200000 takes three reads of 81920, 81920 and 36160 bytes. Ten
                // empty reads, each followed by a 50 ms wait, end the loop early.
                while (SynchronizedBytes < TotalSize && failCount < 10)
                {
                    int read = await input.ReadAsync(buffer, 0, buffer.Length, cancellationTokenSource.Token);
                    if (read == 0)
                    {
                        failCount++;
                        await Task.Delay(50); // wait for more data
                    }
                    else
                    {
                        await output.WriteAsync(buffer, 0, read, cancellationTokenSource.Token);
                        SynchronizedBytes += read;
                        ProgressChanged?.Invoke(this, EventArgs.Empty);
                    }
                }
                // Reaching this line with fewer than 10 empty reads means the expected size was
                // copied.
                if (failCount < 10)
                    return;
            }

            // Fallback after ten empty reads: both streams are opened again and copied to the end
            // of the input without a size limit, and the output position becomes the final byte
            // count.
            using (Stream input = GetInputStream(), output = GetOutputStream())
            {
                await input.CopyToAsync(output, 81920, cancellationTokenSource.Token);
                SynchronizedBytes = output.Position;
                ProgressChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        protected virtual void OnFinished()
        {
            Finished?.Invoke(this, EventArgs.Empty);
        }

        protected abstract Stream GetInputStream();

        protected abstract Stream GetOutputStream();
    }
}
