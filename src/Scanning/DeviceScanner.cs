/*
 * Scans one device's collection. It compares the files stored for the collection with the files
 * found under the device's root folders, reads tags from new, modified or stale files into file
 * entities, adds them to the data store, removes entries whose files are gone, and saves.
 * ScanAsync drives this: FindFilesAsync lists files by building file trees in parallel, then
 * ScanFilesAsync runs each chosen file through ScanFile and OnScanFileInternal. After a successful
 * listing a DeviceWatcher is started, and its change events rescan or delete single files through
 * the same ScanFile path. Removals from either path share one static dialog, and progress is
 * reported through a lazily created three-stage DeviceProgressItem.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using TormeraComponents;
using MediaManager.Data;
using MediaManager.IO;
using MediaManager.Model;
using MediaManager.Mbs;
using MediaManager.Progress;
using MediaManager.Progress.Statistics;
using MediaManager.Tagging;
using MediaManager.Utils;
using ManagedConfig;
using BelsaTra.Utils;

namespace MediaManager.Scanning
{
    internal class DeviceScanner : IDisposable, IDeviceScanner
    {
        public bool ScanAllRootFolders { get; set; } = true;
        public bool ScanNewFiles { get; set; } = true;
        public bool RemoveOldFiles { get; set; } = true;
        public bool ScanModifiedFiles { get; set; } = true;
        public bool LiveAddingNewFiles { get; set; } = true;
        public bool UseWatcher { get; set; } = true;

        /// <summary>
        /// ScanAsync skips the scan only while the time since the collection's last scan is below
        /// this value, so at zero a scan runs unless the stored scan time lies in the future.
        /// </summary>
        public TimeSpan CollectionDirtyThreshold { get; set; } = TimeSpan.Zero;
        /// <summary>
        /// Stored files whose last scan is older than this are rescanned even if unmodified; with
        /// the default, a file last scanned 31 days ago qualifies.
        /// </summary>
        public TimeSpan FileDirtyThreshold { get; set; } = TimeSpan.FromDays(30);

        private readonly Device device;
        private readonly MoData data;
        private readonly ITagsAnalyzer tagsAnalyzer = MoManager.Instance.TagsAnalyzer;
        private readonly IndexUploader indexUploader;

        public DeviceScanner(Device device, MoManager moManager)
        {
            this.device = device;
            data = moManager.Data;
            // The device's own setting replaces the property's default of true.
            RemoveOldFiles = device.RemoveOldFiles;
            // The uploader is disabled while ScanFilesAsync runs and re-enabled afterwards.
            indexUploader = moManager.MbsOperations.GetOrCreateIndexUploader(device);
        }

        public Device Device => device;

        private DeviceWatcher deviceWatcher;

        public DeviceWatcher DeviceWatcher => deviceWatcher;

        public bool ScanAllFiles { get; set; }

        /// <summary>
        /// Pairs a found file with the key used to match it against stored entries, plus the root
        /// folder type and media type that decide how its media type is computed.
        /// </summary>
        private class FileWrapper
        {
            public FileWrapper(IFileInfo file, RootDirectory.Types rootDirectoryType, MediaTypes mediaType)
            {
                // The normalized identifier is compared with the stored FileBase.NormalizedPath
                // keys in ScanAsync; Path.Original keeps the raw text for display and lookups.
                Path = IdentifierUtils.GetIdentifier(file.Path);
                File = file;
                RootDirectoryType = rootDirectoryType;
                MediaType = mediaType;
            }

            public NormalizedString Path { get; }

            public IFileInfo File { get; }

            public RootDirectory.Types RootDirectoryType { get; }

            public MediaTypes MediaType { get; }

            public override string ToString()
            {
                return $"{RootDirectoryType} - {Path}";
            }
        }

        /// <summary>
        /// Rereads one stored file and merges the fresh values into the existing instance, so
        /// objects that hold that instance see the update. The stored media type is passed in, so
        /// it is reused unless it is None. If the read yields no MediaFile, for example an empty or
        /// unreadable file, nothing changes.
        /// </summary>
        public void RescanFile(MediaFile file)
        {
            var fileWrapper = new FileWrapper(device.IO.GetFile(file.Path), RootDirectory.Types.All, file.MediaType);
            if (!(ScanFile(fileWrapper) is MediaFile newMediaFile))
            {
                return;
            }

            // Keeps the stored title: without this step the merge would take the title from the
            // tags or the file name.
            if (!string.IsNullOrEmpty(file.PureTitle))
            {
                newMediaFile.SetTitle(file.PureTitle, file.TitleSuffix);
            }

            newMediaFile.MergeTo(file);
            file.Notify();
        }

        // A root folder that can't be found is not walked, and its stored files are kept.
        private IEnumerable<RootDirectory> RootDirectoriesToIgnore => ScanAllRootFolders
            ? RootDirectory.GetCleanedRootDirectories(device.AllRootDirectories).Where(d => !device.IO.GetDirectory(d.FullPath).Exists)
            : device.AllRootDirectories.Intersect(device.AllRootDirectories);

        /// <summary>
        /// Built on first access; ResetProgress clears it so the next access starts a fresh
        /// progress tree.
        /// </summary>
        public ProgressItem Progress => progress ?? (progress = new DeviceProgressItem(this));

        public void ResetProgress()
        {
            progress = null;
        }

        public async Task ScanAsync()
        {
            var collection = device.Collection;

            // For example, with a one-hour threshold and a scan 20 minutes ago, nothing is scanned
            // but the watcher is still started.
            if (DateTime.UtcNow - collection.ScanTime < CollectionDirtyThreshold)
            {
                MoManager.Logger.Info("Device " + device.Name + " is not scanned because the collection dirty threshold is not exceeded");
                InitializeWatcher();
                return;
            }

            // Listed once because the property checks directory existence on every enumeration.
            var rootDirectoriesToIgnore = RootDirectoriesToIgnore.ToList();

            // ReSharper disable once ComplexConditionExpression
            var existingFiles = new Dictionary<NormalizedString, FileBase>();

            // Stored files under an ignored root are left out, so they are neither rescanned nor
            // treated as removed. Because the indexer is used, a repeated normalized path keeps
            // the last file.
            foreach (var file in data.GetFiles(collection)
                .Where(f => !rootDirectoriesToIgnore.Any(r => r.Contains(f.NormalizedPath))).ToList())
            {
                existingFiles[file.NormalizedPath] = file;
            }

            // Null means the listing failed and was logged; the scan ends without a watcher,
            // removals or a new ScanTime.
            var allFiles = await FindFilesAsync();
            if (allFiles == null)
            {
                return;
            }

            InitializeWatcher();

            // checking existing files against the current files
            List<FileWrapper> filesToScan = new List<FileWrapper>();
            // With ScanAllFiles, every found file is rescanned regardless of its stored state.
            if (ScanAllFiles)
            {
                filesToScan = allFiles;
            }
            else
            {
                if (ScanNewFiles)
                    filesToScan.AddRange(allFiles.Where(f => !existingFiles.ContainsKey(f.Path)));
                // A stored file is rescanned if it changed after its last scan, when
                // ScanModifiedFiles is set, or if that scan is older than FileDirtyThreshold. The
                // two filters exclude each other, so no file is listed twice.
                filesToScan.AddRange(allFiles.Where(f => existingFiles.TryGetValue(f.Path, out FileBase moFile) && ((ScanModifiedFiles && f.File.LastModifiedTime > moFile.ScanTime) || DateTime.UtcNow - moFile.ScanTime > FileDirtyThreshold)));
            }

            try
            {
                // The finally block re-enables the uploader even when scanning throws; the error
                // is only logged, and removal and saving still follow.
                indexUploader.IsEnabled = false;

                await ScanFilesAsync(filesToScan);
            }
            catch (Exception ex)
            {
                MoManager.Logger.Error("Error while scanning the files: " + ex.Message);
            }
            finally
            {
                indexUploader.IsEnabled = true;
            }

            // Stored paths not found on disk are removed, except files currently flagged as
            // Processing.
            if (RemoveOldFiles)
            {
                var removedFilesArray = existingFiles.Keys.Except(allFiles.Select(f => f.Path))
                    .Select(f => existingFiles[f]).Where(f => !f.TemporaryStates.HasFlag(TemporaryStates.Processing)).ToArray();

                if (removedFilesArray.Length > 0)
                {
                    // Only media files are counted in the dialog, both for the removed count and
                    // for the total.
                    ShowRemovedFilesDialog(removedFilesArray.OfType<MediaFile>().Count(), existingFiles.Values.OfType<MediaFile>().Count());
                    UserDataEvents.DeleteMoFiles(removedFilesArray, "Rescan");

                    MoManager.Instance.MusicOrganizer.DeleteFiles(removedFilesArray);
                }
            }

            // This timestamp is what the CollectionDirtyThreshold check compares against on the
            // next scan.
            collection.ScanTime = DateTime.UtcNow;
            data.Update(new DataUpdateMessage(new EntityBase[] { collection }));

            // save the changes
            var saveChangesProgress = progress.SaveChanges;
            // A failed save is logged, and the stage is finished either way.
            saveChangesProgress.Start();
            try
            {
                await data.SaveChangesAsync(saveChangesProgress);
            }
            catch (Exception ex)
            {
                MoManager.Logger.Error("Cannot save changes: " + ex.Message);
            }

            saveChangesProgress.Finish();
        }

        /// <summary>
        /// Any previous watcher is disposed first, so repeated scans leave one watcher. Each change
        /// event is handed to the thread pool, so tag reading does not run on the watcher's event
        /// thread.
        /// </summary>
        private void InitializeWatcher()
        {
            if (UseWatcher)
            {
                deviceWatcher?.Dispose();
                deviceWatcher = new DeviceWatcher(device);
                deviceWatcher.FilesChanged += (s, e) => Task.Run(() => DeviceWatcher_FilesChanged(s, e));
                deviceWatcher.Start();
            }
        }

        /// <summary>
        /// Turns any listing failure into null, which ScanAsync treats as a reason to stop.
        /// </summary>
        private async Task<List<FileWrapper>> FindFilesAsync()
        {
            try
            {
                return await FindFilesCoreAsync();
            }
            catch (Exception ex)
            {
                LogHelper.Logger.Info("DeviceScanner.FindFilesAsync thrown an error", ex);
                return null;
            }
        }

        private async Task<List<FileWrapper>> FindFilesCoreAsync()
        {
            ConcurrentBag<FileWrapper> result = new ConcurrentBag<FileWrapper>();

            // remove root directories that are ignored
            var rootDirectoriesToUse = RootDirectory.GetCleanedRootDirectories(device.AllRootDirectories.Except(RootDirectoriesToIgnore));
            // One FileTree per remaining root folder, each with its own dynamically weighted child
            // in the FindAllFiles progress stage.
            var fileTrees =
                rootDirectoriesToUse.ToDictionary(d => new FileTree(device.IO.GetDirectory(d.FullPath)),
                    d => progress.FindAllFiles.Add(new ProgressCollection().AssignDynamicWeight("FindFiles: " + d.FullPath)));

            // All trees are built concurrently.
            await Task.WhenAll(fileTrees.Select(p => p.Key.BuildAsync(p.Value)));

            // Directories from all trees are flattened and handled in parallel, hence the
            // ConcurrentBag; the result order is not defined.
            fileTrees.Keys.SelectMany(t => t.Root.GetAllChildren(true)).AsParallel().ForAll(d =>
            {
                // A directory that matches no root folder gets type All.
                var rootDirectory = device.GetRootDirectory(d.DirectoryInfo.Path, out var mediaType);

                d.Files.ForEach(f => result.Add(new FileWrapper(f, rootDirectory?.Type ?? RootDirectory.Types.All, mediaType)));
            });

            return result.ToList();
        }

        private async Task ScanFilesAsync(List<FileWrapper> filesToScan)
        {
            // This local shadows the field and refers to the ScanFiles stage only.
            var progress = this.progress.ScanFiles;

            // The stage is still started and finished, so it shows as complete.
            if (filesToScan.Count == 0)
            {
                Console.WriteLine("Nothing for scanning");
                progress.Start();
                progress.Finish();
                return;
            }

            progress.MaxValue = filesToScan.Count;

            // Sorted by normalized path; only the sequential branch keeps this order while
            // processing.
            filesToScan.Sort((l, r) => l.Path.CompareTo(r.Path));

            var filesToAdd = new ConcurrentQueue<FileBase>();

            // The token passed to Task.Run only prevents the work from starting if cancellation
            // was already requested.
            await Task.Run(() =>
            {
                // Directory, ImmutableDirectory and MassStorage devices are scanned in parallel;
                // other device types one file at a time.
                switch (device.Type)
                {
                    case DeviceTypes.Directory:
                    case DeviceTypes.ImmutableDirectory:
                    case DeviceTypes.MassStorage:
                        filesToScan.AsParallel().ForAll(ProcessFile);
                        break;

                    default:
                        filesToScan.ForEach(ProcessFile);
                        break;
                }
            }, progress.CancellationToken);

            // Only used when LiveAddingNewFiles is off; queued files are added on this thread
            // after all processing is done.
            while (filesToAdd.TryDequeue(out var file))
            {
                data.Add(file);
            }

            progress.Finish();

            void ProcessFile(FileWrapper f)
            {
                // After a skip, the remaining files return here without being added or counted.
                if (progress.IsSkipRequested)
                {
                    return;
                }

                // Checked on both sides of ScanFile, so the slow tag read is bracketed.
                progress.CheckStopOrPaused();

                progress.SecondaryText = f.Path.Original;

                var newFile = ScanFile(f);
                newFile.Collection = device.Collection;

                progress.CheckStopOrPaused();

                // Live adding calls data.Add from the worker threads as each file completes.
                if (LiveAddingNewFiles)
                {
                    data.Add(newFile);
                }
                else
                {
                    filesToAdd.Enqueue(newFile);
                }

                progress.Increment();
            }
        }

        /// <summary>
        /// Passes MediaTypes.None, so the media type is computed from the tags and the given root
        /// type.
        /// </summary>
        public FileBase ScanFile(string filePath, RootDirectory.Types rootDirectoryType = RootDirectory.Types.All)
        {
            return ScanFile(new FileWrapper(device.IO.GetFile(filePath), rootDirectoryType, MediaTypes.None));
        }

        /// <summary>
        /// File system values are applied after the tag-derived entity is built. ScanTime is UTC,
        /// and ScanAsync compares it with LastModifiedTime.
        /// </summary>
        private FileBase ScanFile(FileWrapper fileWrapper)
        {
            var file = fileWrapper.File;
            FileBase newFile = OnScanFileInternal(fileWrapper);

            newFile.Collection = device.Collection;
            newFile.Path = file.Path;
            newFile.Size = file.Length;
            newFile.ModifiedTime = file.LastModifiedTime;
            newFile.ScanTime = DateTime.UtcNow;
            newFile.Hash = file.FileHash;

            if (file.IsHidden)
            {
                newFile.Flags |= FlagTypes.Hidden;
            }

            return newFile;
        }

        /// <summary>
        /// Any failure while reading tags is logged and turned into an OtherFile, so one bad file
        /// does not stop the scan.
        /// </summary>
        private FileBase OnScanFileInternal(FileWrapper fileWrapper)
        {
            try
            {
                // empty files are not passed to the tag reader
                if (fileWrapper.File.Length == 0)
                {
                    return new OtherFile();
                }

                var tags = tagsAnalyzer.ReadTags(fileWrapper.File);

                // With no title in the tags, the file name is used; for example, "Intro.mp3"
                // becomes "Intro" with no suffix.
                if (string.IsNullOrEmpty(tags.PureTitle))
                {
                    tags.PureTitle = Path.GetFileNameWithoutExtension(fileWrapper.File.Path);
                    tags.TitleSuffix = null;
                }

                var result = TagsCollection.MusicTagsToFile(tags);
                if (result is MediaFile mediaFile)
                {
                    // A media type carried by the wrapper wins; None means it is computed from the
                    // tag media type and the root folder type.
                    mediaFile.MediaType = fileWrapper.MediaType != MediaTypes.None ? fileWrapper.MediaType : tags.MediaType.ComputeMediaType(fileWrapper.RootDirectoryType);

                    // For media types where IsMae holds, the title is set again without a suffix.
                    if (mediaFile.MediaType.IsMae())
                    {
                        mediaFile.SetTitle(mediaFile.Title, null);
                    }
                }

                return result;
            }
            catch (Exception ex)
            {
                LogHelper.Info("Cannot scan file '" + fileWrapper.File.Path + "'", ex);
            }

            return new OtherFile();
        }

        /// <summary>
        /// Changed paths are split by System.IO.File.Exists into ones to rescan and ones to treat
        /// as missing. Rescanned files are added immediately.
        /// </summary>
        private void DeviceWatcher_FilesChanged(object sender, DeviceWatcher.FilesChangedEventArgs e)
        {
            var filesToRescan = e.ChangedFiles.Where(f => System.IO.File.Exists(f)).ToList();

            var fileWrappers = filesToRescan.Select(f =>
            {
                var rootDirectory = device.GetRootDirectory(f, out var mediaType);

                return new FileWrapper(device.IO.GetFile(f), rootDirectory?.Type ?? RootDirectory.Types.All, mediaType);
            }).ToList();

            var missingFiles = new List<string>();
            // A file deleted between the existence check and the read raises FileNotFoundException
            // and is recorded as missing. The lock is needed because the loop runs in parallel.
            fileWrappers.AsParallel().ForAll(f =>
            {
                try
                {
                    data.Add(ScanFile(f));
                }
                catch (FileNotFoundException fnf)
                {
                    LogHelper.Info($"DeviceWatcher: File '{f}' no longer exists", fnf);
                    lock (missingFiles)
                    {
                        missingFiles.Add(f.Path.Original);
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.Error($"DeviceWatcher: File '{f}' cannot be process", ex);
                }
            });

            // remove if not exists
            if (RemoveOldFiles)
            {
                // Paths that did not exist at the start are added to the missing list; only those
                // with a stored entry are deleted.
                missingFiles.AddRange(e.ChangedFiles.Except(filesToRescan));

                var foundMissingFiles = missingFiles.Select(f => data.GetFile(device.Collection, f)).NotNull()
                    .ToArray();
                if (foundMissingFiles.Length > 0)
                {
                    // The dialog's total is computed the same way as in ScanAsync, excluding
                    // ignored roots.
                    var rootDirectoriesToIgnore = RootDirectoriesToIgnore.ToList();

                    // ReSharper disable once ComplexConditionExpression
                    var allFiles = data.GetFiles(device.Collection)
                        .Where(f => !rootDirectoriesToIgnore.Any(r => r.Contains(f.NormalizedPath))).ToList();

                    ShowRemovedFilesDialog(foundMissingFiles.OfType<MediaFile>().Count(), allFiles.OfType<MediaFile>().Count());
                    UserDataEvents.DeleteMoFiles(foundMissingFiles, "ExternalChange");
                    MoManager.Instance.MusicOrganizer.DeleteFiles(foundMissingFiles);
                }
            }
        }

        /// <summary>
        /// Removed counts accumulate in a shared counter while a dialog is open; for example, 3 and
        /// then 2 removed files update the open dialog's text to 5. With no dialog open, a new one
        /// is shown. Checking its verification box makes later calls return early.
        /// </summary>
        private static void ShowRemovedFilesDialog(int removedFiles, int totalCount)
        {
            if (removedFiles == 0 || MediaManagerConfig.Instance.DontShowRemovedFilesDialog)
            {
                return;
            }

            var removedCount = Interlocked.Add(ref currentRemovedFiles, removedFiles);
            var message = string.Format(GUIUtils.GetStringResource("DeleteFiles_RemoveFromCollection"), removedCount, totalCount);

            var taskDialog = currentTaskDialog;
            if (taskDialog != null)
            {
                try
                {
                    UIDispatcher.BeginInvokeIfNecessary_NoLog(() => { taskDialog.SetMainInstruction(message); });
                }
                catch (Exception ex)
                {
                }
            }
            else
            {
                var options = TaskDialogOptions.Default;
                options.MainInstruction = message;
                options.VerificationText = GUIUtils.GetStringResource("IDS_DontShowAgain_Text");
                options.Callback = OnShowRemovedFilesInfo;

                if (TaskDialog.Show(options).VerificationChecked == true)
                {
                    MediaManagerConfig.Instance.DontShowRemovedFilesDialog = true;
                }
            }
        }

        /// <summary>
        /// Static, so all scanners share one dialog and one counter.
        /// </summary>
        private static IActiveTaskDialog currentTaskDialog;
        private readonly List<FileWrapper> allFoundFiles = new List<FileWrapper>();
        private static int currentRemovedFiles;

        /// <summary>
        /// Tracks the open dialog; when it is destroyed, the reference and the accumulated count
        /// are reset.
        /// </summary>
        private static TaskDialogCallbackResult OnShowRemovedFilesInfo(TaskDialogNotificationArgs e)
        {
            if (e.Notification == TaskDialogNotificationType.Created)
            {
                currentTaskDialog = e.Dialog;
            }
            else if (e.Notification == TaskDialogNotificationType.Destroyed)
            {
                currentTaskDialog = null;
                currentRemovedFiles = 0;
            }

            return new TaskDialogCallbackResult();
        }

        #region IDisposable

        /// <summary>
        /// Only the watcher is released; a running scan is not stopped.
        /// </summary>
        public void Dispose()
        {
            deviceWatcher?.Dispose();
        }

        #endregion

        /// <summary>
        /// The three stages follow the order of ScanAsync: finding files, reading tags, then
        /// saving.
        /// </summary>
        public class DeviceProgressItem : ProgressCollection
        {
            private readonly DeviceScanner deviceScanner;

            public ProgressCollection FindAllFiles { get; }

            public CounterProgressItem ScanFiles { get; }

            public AutoIncrementProgressItem SaveChanges { get; }

            public DeviceProgressItem(DeviceScanner deviceScanner)
            {
                this.deviceScanner = deviceScanner;
                FindAllFiles = Add(new ProgressCollection {MainText = $"'{deviceScanner.device.Name}' - Processing collection", SecondaryText = "Finding Files"});
                // CanSkip makes IsSkipRequested possible in ProcessFile; MaxValue is replaced with
                // the file count in ScanFilesAsync.
                ScanFiles = Add(new CounterProgressItem(1) {MainText = $"'{deviceScanner.device.Name}' - Analyzing file tags", CanSkip = true});
                SaveChanges = Add(new AutoIncrementProgressItem {MainText = $"'{deviceScanner.device.Name}' - Saving to local database"});
            }
        }

        private readonly List<FileWrapper> filesToScan = new List<FileWrapper>();
        private readonly List<FileBase> filesToRemove = new List<FileBase>();
        private DeviceProgressItem progress;
    }
}
