using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MediaManager.IO;
using MediaManager.Model;
using MediaManager.Progress;

namespace MediaManager.BackgroundJobs
{
    /// <summary>
    /// Work of one kind on the files of one device. Pending work is kept as a temporary state on
    /// each file (TemporaryState), so it is resumed after a restart; the state is cleared once the
    /// file is done or the work is dropped.
    /// </summary>
    public abstract class BackgroundJob
    {
        protected readonly List<FileItem> fileItems = new List<FileItem>();
        private readonly object syncRoot = new object();
        private bool isRunning;

        protected BackgroundJob(Device device)
        {
            Device = device;
            CreatedTime = DateTime.Now;
            Vm = new BackgroundJobVm(this);
        }

        #region Properties

        public Device Device { get; }

        public DateTime CreatedTime { get; }

        public BackgroundJobVm Vm { get; }

        /// <summary>
        /// The temporary state that marks the files this job works on.
        /// </summary>
        public abstract TemporaryStates TemporaryState { get; }

        public abstract string Description { get; }

        public IEnumerable<FileItem> FileItems
        {
            get
            {
                lock (syncRoot)
                {
                    return fileItems.ToList();
                }
            }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Takes the files of this device that carry this job's state and are not in the job yet.
        /// The state is taken out of the given entries, and files left with no state are removed
        /// from the dictionary, so the next job does not take the same work again.
        /// </summary>
        public void AddNewFiles(Dictionary<FileBase, TemporaryStates> allFiles)
        {
            bool added = false;

            foreach (var pair in allFiles.ToList())
            {
                var file = pair.Key;
                if (file.Device != Device || !pair.Value.HasFlag(TemporaryState) || !CanHandle(file))
                {
                    continue;
                }

                lock (syncRoot)
                {
                    var index = fileItems.FindIndex(i => i.File == file);
                    var existing = index < 0 ? null : fileItems[index];

                    // A file that is done or was given up carries the state again only when the
                    // work was asked for anew. A file that failed keeps its state until the job
                    // is cleaned up, so it is only taken again when its device is back (only files
                    // of online devices are handed in) and a retry was asked for.
                    bool again = existing != null &&
                                 (existing.State == FileStates.Success || existing.State == FileStates.Aborted ||
                                  (existing.State == FileStates.Failed && existing.FailReason == FailReasons.CollectionOffline && Vm.IsRetryWhenConnectedRequested));

                    if (existing == null || again)
                    {
                        var item = CreateFileItem(file);
                        if (existing == null)
                        {
                            fileItems.Add(item);
                        }
                        else
                        {
                            fileItems[index] = item;
                        }

                        if (item.Progress is ProgressItem progressItem)
                        {
                            (Vm.Progress as ProgressCollection)?.Add(progressItem);
                        }

                        added = true;
                    }
                }

                var rest = pair.Value & ~TemporaryState;
                if (rest == TemporaryStates.None)
                {
                    allFiles.Remove(file);
                }
                else
                {
                    allFiles[file] = rest;
                }
            }

            if (added)
            {
                UpdateVm();
            }
        }

        /// <summary>
        /// Works through the scheduled files, one after the other. A call while the job is still
        /// running returns at once.
        /// </summary>
        public void Run()
        {
            lock (syncRoot)
            {
                if (isRunning)
                {
                    return;
                }

                isRunning = true;
            }

            try
            {
                FileItem item;
                while ((item = NextScheduledItem()) != null)
                {
                    RunItem(item);
                    UpdateVm();
                }
            }
            finally
            {
                Vm.CurrentFileItem = null;
                lock (syncRoot)
                {
                    isRunning = false;
                }

                UpdateVm();
            }
        }

        public FileItem GetFileItem(FileBase file)
        {
            lock (syncRoot)
            {
                return fileItems.FirstOrDefault(i => i.File == file);
            }
        }

        /// <summary>
        /// Drops the work that is not done: the files lose this job's state and count as aborted.
        /// </summary>
        public void Discard()
        {
            foreach (var item in FileItems.Where(i => i.State != FileStates.Success))
            {
                item.State = FileStates.Aborted;
                OnDropFile(item);
            }

            UpdateVm();
        }

        /// <summary>
        /// Called when the job leaves the list. Failed files lose their state, except those that
        /// failed because their device was offline when a retry after reconnecting was asked for.
        /// </summary>
        public void CleanUp()
        {
            foreach (var item in FileItems.Where(i => i.State != FileStates.Success))
            {
                if (item.FailReason == FailReasons.CollectionOffline && Vm.IsRetryWhenConnectedRequested)
                {
                    continue;
                }

                OnDropFile(item);
            }

            OnCleanUp();
        }

        /// <summary>
        /// Stores the files' states so the work is still there at the next start.
        /// </summary>
        public static void SaveChanges()
        {
            MoManager.Instance.Data.SaveChangesAndWait();
        }

        /// <summary>
        /// The names of the devices for messages; a plugin device is named by its plugin.
        /// </summary>
        public static string GetDeviceOrPluginName(params Device[] devices)
        {
            return string.Join(", ", devices.Where(d => d != null).Select(d => (d.IO as PhysicalPluginDeviceIO)?.PluginName ?? d.Name));
        }

        #endregion

        #region Overridables

        /// <summary>
        /// Does the work on one file; true when it succeeded.
        /// </summary>
        protected abstract bool OnHandleOneFile(FileItem fileItem);

        protected virtual FileItem CreateFileItem(FileBase file)
        {
            return new FileItem(this, file);
        }

        /// <summary>
        /// Whether this job takes the file; all files with the job's state by default.
        /// </summary>
        protected virtual bool CanHandle(FileBase file)
        {
            return true;
        }

        /// <summary>
        /// The file's work is given up: by default its state is cleared and stored.
        /// </summary>
        protected virtual void OnDropFile(FileItem fileItem)
        {
            ClearState(fileItem.File);
        }

        protected virtual void OnCleanUp()
        {
        }

        /// <summary>
        /// Recomputes the view model. The panel is hidden while the job has no files and shown once
        /// it has many files, failures or takes a while; it is not hidden again after that.
        /// </summary>
        protected virtual void OnUpdateVm()
        {
            if (fileItems.Count == 0)
            {
                Vm.IsVisible = false;
            }
            else if (fileItems.Count >= 5 || fileItems.Any(i => i.State == FileStates.Failed) || DateTime.Now - CreatedTime > TimeSpan.FromSeconds(2))
            {
                Vm.IsVisible = true;
            }

            Vm.Update();
        }

        #endregion

        #region Helpers

        protected void ClearState(FileBase file)
        {
            if (file.TemporaryStates.HasFlag(TemporaryState))
            {
                file.TemporaryStates &= ~TemporaryState;
                Data.MoData.SaveChanges(new EntityBase[] { file });
            }
        }

        private FileItem NextScheduledItem()
        {
            lock (syncRoot)
            {
                return fileItems.FirstOrDefault(i => i.State == FileStates.Scheduled);
            }
        }

        private void RunItem(FileItem item)
        {
            var progress = item.Progress as ProgressItem;

            if (!Device.IsEnabledAndOnline)
            {
                item.FailReason = FailReasons.CollectionOffline;
                item.State = FileStates.Failed;
                Vm.AddOfflineDevice(Device);
                return;
            }

            item.State = FileStates.Running;
            Vm.CurrentFileItem = item;
            Vm.CurrentText = item.Name;
            progress?.Start();
            UpdateVm();

            try
            {
                item.Progress?.CheckStopOrPaused();

                if (OnHandleOneFile(item))
                {
                    item.FailReason = FailReasons.None;
                    item.State = FileStates.Success;
                    ClearState(item.File);
                }
                else
                {
                    if (item.FailReason == FailReasons.None)
                    {
                        item.FailReason = FailReasons.Other;
                    }

                    item.State = FileStates.Failed;
                }
            }
            catch (OperationCanceledException)
            {
                item.State = FileStates.Aborted;
                OnDropFile(item);
            }
            catch (Exception e)
            {
                item.ErrorMessage = e.Message;
                item.FailReason = GetFailReason(e);
                item.State = FileStates.Failed;
                if (item.FailReason == FailReasons.CollectionOffline)
                {
                    Vm.AddOfflineDevice(Device);
                }

                LogHelper.Info($"{GetType().Name}: cannot handle '{item.File?.Path}'", e);
            }
            finally
            {
                progress?.Finish();
            }
        }

        private FailReasons GetFailReason(Exception e)
        {
            switch (e)
            {
                case FileNotFoundException _:
                    return FailReasons.MissingFile;
                case DirectoryNotFoundException _:
                    return Device.IsOnline ? FailReasons.MissingFile : FailReasons.CollectionOffline;
                case IOException _:
                    return FailReasons.FileInUse;
                case UnauthorizedAccessException _:
                    return FailReasons.FileInUse;
                default:
                    return FailReasons.Other;
            }
        }

        private void UpdateVm()
        {
            lock (syncRoot)
            {
                OnUpdateVm();
            }
        }

        #endregion
    }
}
