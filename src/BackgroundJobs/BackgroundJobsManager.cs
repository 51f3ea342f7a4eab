/*
 * Runs pending work on media files in the background, one set of jobs per device. Callers set
 * temporary state flags on files and save them. A pass on a worker thread then reads every flagged
 * file on an enabled, online device, offers the files to queued jobs and builds new jobs, which
 * are added on the UI dispatcher, with a resume-or-discard prompt if asked. A long-running loop,
 * started on the first device load, runs the queued jobs about once a second and clears the queue
 * when they are done. The addingNewFiles flag keeps the loop and the passes from overlapping.
 */
using AudialsItems;
using BelsaTra.Utils;
using ManagedInterfaces;
using MediaManager.Data;
using MediaManager.Model;
using MediaManager.Progress;
using MediaManager.Reorganize;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MediaManager.BackgroundJobs.BackgroundJobContent;
using Utils;
using System.Windows;

namespace MediaManager.BackgroundJobs
{
    public class BackgroundJobsManager : IBackgroundJobs
    {
        /// <summary>
        /// Set by the first AddFilesFromDevices call, so only that call starts the run loop.
        /// </summary>
        bool isInitialized;
        /// <summary>
        /// True from the start of a pass until its jobs are added, or until it finds nothing;
        /// WaitForAddingNewFiles polls it.
        /// </summary>
        bool addingNewFiles;
        readonly object addingNewFilesLock = new object();
        /// <summary>
        /// Shared by the run loop, worker passes and the UI thread; most readers iterate a ToArray
        /// snapshot.
        /// </summary>
        readonly ConcurrentQueue<BackgroundJob> currentJobs = new ConcurrentQueue<BackgroundJob>();

        public BackgroundJobsVm Vm { get; } = new BackgroundJobsVm();

        public BackgroundJobsManager()
        {
            Vm.CloseCommand = new RelayCommand(OnCleanUp);
            // The retry command is disabled once the manager's view model records a retry request.
            Vm.RetryWhenConnectedCommand = new RelayCommand(() => ShowRetryWhenConnectedDialog(), () => !Vm.IsRetryWhenConnectedRequested);
        }

        internal void AddFilesFromDevices(Device[] devices)
        {
            // askUser is true here, so flagged files found when devices load are offered to the
            // user to resume or discard.
            AddNewFiles(true);

            if (!isInitialized)
            {
                isInitialized = true;
                new Task(OnContinuousRunning, TaskCreationOptions.LongRunning).Start();
            }
        }

        internal void OnDeviceOffline(Device device)
        {
            // For each job on that device, items that failed for another reason or a missing file
            // are marked as failed because the collection is offline, and the device is recorded
            // on the job's view model.
            foreach (var job in currentJobs.ToArray().Where(j => j.Device == device))
            {
                foreach (var item in job.FileItems.Where(f => f.FailReason == FailReasons.Other || f.FailReason == FailReasons.MissingFile).ToList())
                    item.FailReason = FailReasons.CollectionOffline;

                job.Vm.AddOfflineDevice(device);
                job.Vm.Update();
            }

            Vm.Update();
        }

        /// <summary>
        /// Flags are OR-ed in, so one file can carry several pending operations; the saved flags
        /// are what the next pass reads back, and that pass runs without a prompt.
        /// </summary>
        public void AddTempState(FileBase file, TemporaryStates temporaryState)
        {
            file.TemporaryStates |= temporaryState;
            MoData.SaveChanges(file);

            AddNewFiles(false);
        }

        public void AddTempState(IEnumerable<FileBase> files, TemporaryStates temporaryState)
        {
            var tempFiles = files.ToArrayIfNeeded();

            // An empty input saves nothing and starts no pass.
            if (tempFiles.Length == 0)
                return;

            tempFiles.ForEach(f => f.TemporaryStates |= temporaryState);
            MoData.SaveChanges(tempFiles);

            AddNewFiles(false);
        }

        public void DeleteFiles(params FileBase[] files)
        {
            AddTempState(files, TemporaryStates.ToBeDeleted);
        }

        public void SaveTags(params MediaFile[] files)
        {
            AddTempState(files, TemporaryStates.ToBeTagged);
        }

        public void RescanFiles(params FileBase[] files)
        {
            AddTempState(files, TemporaryStates.ToBeRescanned);
        }

        public void ReorderFiles(IEnumerable<MediaFile> files, Rule rule = null)
        {
            // The files are handed to ReorderJob with the rule before the flag is set and the pass
            // is queued.
            ReorderJob.AddFiles(files, rule);
            AddTempState(files, TemporaryStates.ToBeReordered);
        }

        internal async Task<List<FileBase>> CopyFilesAsync(IEnumerable<string> files, CopyTargetInfo targetInfo)
        {
            // CopyJob turns the source paths into file records, which are flagged ToBeCopied and
            // returned to the caller.
            var tempFiles = await CopyJob.AddFilesAsync(files, targetInfo);

            AddTempState(tempFiles, TemporaryStates.ToBeCopied);

            return tempFiles;
        }

        /// <summary>
        /// async void, so the caller cannot await it; AddFiles runs on a pool thread before the
        /// files are flagged.
        /// </summary>
        public async void CopyFiles(IEnumerable<FileBase> files, Device device, string targetFolder = null)
        {
            var tempFiles = await Task.Run(() => CopyJob.AddFiles(files, device, targetFolder));

            AddTempState(tempFiles, TemporaryStates.ToBeCopied);
        }

        public void EditVideo(MediaFile file, VideoEditorBusinessLogic businessLogic)
        {
            EditVideoJob.AddFile(file, businessLogic);
            AddTempState(file, TemporaryStates.ToBeEdited);
        }

        public void SyncSubtitle(MediaFile file)
        {
            AddTempState(file, TemporaryStates.ToBeSynced);
        }

        /// <summary>
        /// Returns at once; the pass runs on a pool thread.
        /// </summary>
        internal void AddNewFiles(bool askUser)
        {
            Task.Run(() => OnAddNewFiles(askUser));
        }

        void OnAddNewFiles(bool askUser)
        {
            // Blocks the worker thread, not the UI thread, until any earlier pass has finished, so
            // two passes never build jobs from the same pending files at once. The lock makes the
            // wait and the setting of the flag one step, so two passes started together do not
            // both get through.
            lock (addingNewFilesLock)
            {
                WaitForAddingNewFiles();

                addingNewFiles = true;
            }

            // The flags are copied into the dictionary values at this moment, so later changes to
            // a file do not alter this pass. Files on disabled or offline devices keep their flags
            // for a later pass.
            var allFiles = MoManager.Instance.Data.AllFiles
                                .Where(f => f.TemporaryStates != TemporaryStates.None && f.Device.IsEnabledAndOnline)
                                .ToList()
                                .OrderBy(f => f.NormalizedPath)
                                .ToDictionary(f => f, f => f.TemporaryStates);

            if (allFiles.Count == 0)
            {
                addingNewFiles = false;
                return;
            }

            // Queued jobs are offered the snapshot before new jobs are built from it.
            currentJobs.ForEach(j => j.AddNewFiles(allFiles));

            var newJobs = CreateBackgroundJobs(allFiles).ToList();

            // Nothing matched any job kind, so the flag is cleared without touching the UI.
            if (newJobs.Count == 0)
            {
                addingNewFiles = false;
                return;
            }

            // The prompt and the queue change run on the UI thread, and the flag is cleared only
            // afterwards, so the run loop and any next pass keep waiting until the user has
            // answered.
            UIDispatcher.BeginInvoke(() =>
            {
                // Without askUser the jobs are queued directly; if the user discards them, nothing
                // is queued.
                if (!askUser || OnAskUser(newJobs))
                    AddNewJobs(newJobs);

                addingNewFiles = false;
            });
        }

        async void OnContinuousRunning()
        {
            while (true)
            {
                await Task.Delay(1000);

                // After the await this runs on a pool thread, so blocking here does not hold up
                // the UI.
                WaitForAddingNewFiles();

                var st = Stopwatch.StartNew();

                // An edit waits for the editor's save, so it runs beside the other jobs.
                currentJobs.ToArray().ForEach(j =>
                {
                    if (j is EditVideoJob)
                        Task.Run(() => j.Run());
                    else
                        j.Run();
                });

                // Cleanup needs all jobs done. While the panel is visible it also needs every file
                // to have succeeded and the round to have taken at least two seconds. Example:
                // visible, 5 of 5 succeeded in 0.5 s, so keep; 4 of 5 succeeded, so keep until the
                // user closes it. Hidden, so clean up as soon as all are done.
                if (!Vm.AllDone || (Vm.IsVisible && (Vm.SuccessCount != Vm.TotalCount || st.Elapsed.TotalSeconds < 2)))
                    continue;

                OnCleanUp();
            }
        }

        /// <summary>
        /// Must not be called on the UI thread while a pass is pending, because that pass clears
        /// the flag from a dispatcher callback.
        /// </summary>
        internal void WaitForAddingNewFiles()
        {
            while (addingNewFiles)
                Thread.Sleep(100);
        }

        /// <summary>
        /// Lazy: for each device, one job of each of the eight kinds is built and offered that
        /// device's files, and only kinds that took at least one file are yielded, in list order.
        /// </summary>
        IEnumerable<BackgroundJob> CreateBackgroundJobs(Dictionary<FileBase, TemporaryStates> allFiles)
        {
            var filesByDevice = allFiles.GroupBy(f => f.Key.Device).ToList();

            foreach (var deviceFiles in filesByDevice)
            {
                var device = deviceFiles.Key;
                var allDeviceFiles = deviceFiles.ToDictionary(p => p.Key, p => p.Value);

                var jobs = new List<BackgroundJob>
                {
                    new DeleteJob(device),
                    new ReorderJob(device),
                    new RescanJob(device),
                    new SaveTagsJob(device),
                    new CopyJob(device),
                    new DownloadJob(device),
                    new EditVideoJob(device),
                    new SyncSubtitleJob(device)
                };

                jobs.ForEach(j => j.AddNewFiles(allDeviceFiles));

                foreach (var backgroundJob in jobs.Where(j => j.Vm.TotalCount > 0))
                    yield return backgroundJob;
            }
        }

        internal void AddNewJobs(IEnumerable<BackgroundJob> jobs)
        {
            jobs.ForEach(currentJobs.Enqueue);
            // Each job's progress item joins the manager's collection, and BackgroundJobs is
            // replaced with a new array so bindings see the change.
            jobs.ForEach(op => (Vm.Progress as ProgressCollection).Add(op.Vm.Progress as ProgressItem));
            Vm.BackgroundJobs = currentJobs.ToArray().Select(j => j.Vm).ToArray();
        }

        /// <summary>
        /// A ConcurrentQueue cannot remove one item, so the other jobs are copied out, the queue
        /// and progress collection are reset, and the copies are added back.
        /// </summary>
        internal void RemoveJob(BackgroundJob job)
        {
            var jobs = currentJobs.ToList();
            jobs.Remove(job);

            ClearJobs();

            AddNewJobs(jobs);
        }

        void ClearJobs()
        {
            while (currentJobs.Count > 0)
                currentJobs.TryDequeue(out _);

            // A new collection with its own cancellation source replaces the old one, so
            // cancelling earlier jobs does not reach jobs added later.
            Vm.Progress = new ProgressCollection { CancellationTokenSource = new CancellationTokenSource() };
            Vm.BackgroundJobs = currentJobs.ToArray().Select(j => j.Vm).ToArray();
        }

        void OnCleanUp()
        {
            // Each job gets CleanUp before it leaves the queue.
            currentJobs.ToArray().ForEach(j => j.CleanUp());
            ClearJobs();
        }

        internal MediaFile GetDownloadingMediaFile(ManagedAudialsItemState audialsItem)
        {
            // The first download job that maps the item to a media file wins; null if none does.
            return currentJobs.OfType<DownloadJob>().Select(j => j.GetMediaFile(audialsItem)).NotNull().FirstOrDefault();
        }

        public FileItem GetFileItem(FileBase file)
        {
            // Newest job first, so when several jobs hold the same file the most recent item is
            // returned; null if none.
            return currentJobs.ToArray().OrderByDescending(j => j.CreatedTime).Select(j => j.GetFileItem(file)).NotNull().ToList().FirstOrDefault();
        }

        static string GetJobsContent(Dictionary<BackgroundJob, int> jobs)
        {
            // Each job becomes its description plus a formatted file count, with a blank line
            // between jobs.
            return string.Join("\n\n", jobs.Select(j => j.Key.Description + " (" + string.Format(GUIUtils.GetStringResource("BackgroundJobs_FileCount_Simple_StringFormat"), j.Value) + ")"));
        }

        internal void ShowRetryWhenConnectedDialog(BackgroundJob job = null)
        {
            // Without a job argument all queued jobs are considered. Jobs already asked to retry,
            // or with no offline failures, are dropped, and if no offline device remains no dialog
            // is shown.
            var currentJobList = job == null ? currentJobs.ToArray().ToList() : new List<BackgroundJob> { job };
            currentJobList.RemoveAll(j => j.Vm.IsRetryWhenConnectedRequested || j.Vm.FailOfflineCount == 0);
            var devices = currentJobList.SelectMany(j => j.Vm.OfflineDevices).Distinct().ToArray();

            if (devices.Length == 0)
                return;

            var opt = TaskDialogOptions.Default;
            opt.Title = GUIUtils.GetStringResource("BackgroundJobs_RetryWhenConnected_Caption");
            opt.MainInstruction = string.Format(GUIUtils.GetStringResource("BackgroundJobs_RetryWhenConnected_MainInstruction"), BackgroundJob.GetDeviceOrPluginName(devices));
            opt.Content = GetJobsContent(currentJobList.ToDictionary(j => j, j => j.Vm.FailOfflineCount));
            opt.CommonButtons = TaskDialogCommonButtons.No | TaskDialogCommonButtons.Yes;

            if (TaskDialog.Show(opt).Result == TaskDialogSimpleResult.Yes)
            {
                currentJobList.ForEach(j => j.Vm.IsRetryWhenConnectedRequested = true);

                // After Yes, a new pass starts, with a prompt if it builds new jobs.
                AddNewFiles(true);

                Vm.Update();
            }
        }

        internal bool CanExitAudials()
        {
            // Exit is allowed at once when every job is done.
            var jobs = currentJobs.ToArray().Where(j => j.Vm.JobState != JobStates.Done).ToList();

            if (jobs.Count == 0)
                return true;

            var opt = TaskDialogOptions.Default;
            opt.Title = GUIUtils.GetStringResource("BackgroundJobs_ClosingAudialsDialog_Caption");
            opt.Content = GUIUtils.GetStringResource("BackgroundJobs_ClosingAudialsDialog_Content");
            opt.CommandButtons = new[] { GUIUtils.GetStringResource("BackgroundJobs_OngoingJobs_Discard"), GUIUtils.GetStringResource("BackgroundJobs_OngoingJobs_Resume") };
            opt.CommonButtons = TaskDialogCommonButtons.Cancel;

            var button = TaskDialog.Show(opt).CommandButtonResult;

            switch (button)
            {
                // Command button 0 discards the unfinished jobs and saves; button 1 only saves;
                // Cancel or closing the dialog blocks the exit.
                case 0:
                    jobs.ForEach(j => j.Discard());
                    BackgroundJob.SaveChanges();
                    return true;

                case 1:
                    BackgroundJob.SaveChanges();
                    return true;

                default:
                    return false;
            }
        }

        public bool CanDisableDevice(Device device)
        {
            // Same dialog flow as CanExitAudials but limited to the device's unfinished jobs.
            var jobs = currentJobs.ToArray().Where(j => j.Vm.JobState != JobStates.Done && j.Device == device).ToList();

            if (jobs.Count == 0)
                return true;

            var opt = new TaskDialogOptions
            {
                Title = string.Format(GUIUtils.GetStringResource("BackgroundJobs_DisablingCollection_Caption"), BackgroundJob.GetDeviceOrPluginName(device)),
                Content = GUIUtils.GetStringResource("BackgroundJobs_DisablingCollection_Content"),
                CommandButtons = new[] { GUIUtils.GetStringResource("BackgroundJobs_OngoingJobs_Discard").PadRight(100), GUIUtils.GetStringResource("BackgroundJobs_OngoingJobs_Resume").PadRight(100) },
                CommonButtons = TaskDialogCommonButtons.Cancel
            };

            switch (TaskDialog.Show(opt).CommandButtonResult)
            {
                case 0:
                    jobs.ForEach(j => j.Discard());
                    BackgroundJob.SaveChanges();
                    return true;

                case 1:
                    // Resume removes these jobs from the queue without calling Discard.
                    jobs.ForEach(RemoveJob);
                    BackgroundJob.SaveChanges();
                    return true;

                default:
                    return false;
            }
        }

        /// <summary>
        /// Runs on the UI thread from a pass. Custom button 0 (resume) queues the jobs; button 1
        /// discards them and saves; any other result queues nothing.
        /// </summary>
        bool OnAskUser(IEnumerable<BackgroundJob> backgroundJobs)
        {
            var jobs = backgroundJobs.ToList();

            var devices = jobs.Select(j => j.Device).Distinct().ToArray();

            // Guards an empty job list.
            if (devices.Length == 0)
                return false;

            var opt = new TaskDialogOptions
            {
                Title = devices.Length == 1 ? string.Format(GUIUtils.GetStringResource("BackgroundJobs_ResumeJobs_OneDevice_Caption"), BackgroundJob.GetDeviceOrPluginName(devices)) : GUIUtils.GetStringResource("BackgroundJobs_ResumeJobs_MultiDevices_Caption"),
                MainInstruction = devices.Length == 1 ? GUIUtils.GetStringResource("BackgroundJobs_ResumeJobs_OneDevice_MainInstruction") : GUIUtils.GetStringResource("BackgroundJobs_ResumeJobs_MultiDevices_MainInstruction"),
                Content = GetJobsContent(jobs.ToDictionary(j => j, j => j.Vm.TotalCount)),
                CustomButtons = new[] { GUIUtils.GetStringResource("BackgroundJobs_ResumeJobs_ResumeBtn_Caption"), GUIUtils.GetStringResource("BackgroundJobs_ResumeJobs_DiscardBtn_Caption") },
                CommonButtons = TaskDialogCommonButtons.None

            };

            switch (TaskDialog.Show(opt).CustomButtonResult)
            {
                case 0:
                    return true;

                case 1:
                    jobs.ForEach(j => j.Discard());
                    BackgroundJob.SaveChanges();
                    return false;

                default:
                    return false;
            }
        }
    }
}
