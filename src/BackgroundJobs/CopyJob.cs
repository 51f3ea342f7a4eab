using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using MediaManager.IO;
using MediaManager.Model;
using MediaManager.Scanning;
using MediaManager.Tagging;
using MediaManager.Utils;
using BelsaTra.Utils;

namespace MediaManager.BackgroundJobs
{
    /// <summary>
    /// Copies files to a device. Each copy first gets an entry in the target's collection that is
    /// marked as a copied file entry; its hash tells where the content comes from (the id and path
    /// of a library file, or id -1 and the path of a file outside the library). The entry becomes a
    /// normal file once the copy is done, and is removed when the copy is given up.
    /// </summary>
    public class CopyJob : BackgroundJob
    {
        private const string HashPrefix = "copy|";

        public CopyJob(Device device) : base(device)
        {
        }

        public override TemporaryStates TemporaryState => TemporaryStates.ToBeCopied;

        public override string Description => string.Format(GUIUtils.GetStringResource("BackgroundJobs_JobDescription_Copy"), GetDeviceOrPluginName(Device));

        #region Entries

        /// <summary>
        /// Creates and stores the entries for copying library files to the device, into the given
        /// folder or after the device's rules. Each gets a free path on the device.
        /// </summary>
        public static List<FileBase> AddFiles(IEnumerable<FileBase> files, Device device, string targetFolder = null)
        {
            var reorganizeManager = MoManager.Instance.ReorganizeManager;
            var entries = new List<FileBase>();
            var reservedPaths = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            foreach (var file in files.Where(f => f != null))
            {
                FileBase entry = file is MediaFile ? (FileBase)new MediaFile() : new OtherFile();
                file.CopyTo(entry);
                entry.Collection = device.Collection;

                string path = !string.IsNullOrEmpty(targetFolder)
                    ? FileUtils.GetFinalPath(device, Path.Combine(targetFolder, Path.GetFileName(file.Path)))
                    : reorganizeManager.GetFilePathForCopy(file, device);

                if (string.IsNullOrEmpty(path))
                {
                    LogHelper.Logger.Info($"CopyJob: no target path on '{device.Name}' for '{file.Path}'");
                    continue;
                }

                entries.Add(InitializeEntry(entry, device, ReservePath(device, path, reservedPaths), CreateHash(file.Id, file.Path)));
            }

            MoManager.Instance.Data.AddAndSave(entries.ToArray());
            return entries;
        }

        /// <summary>
        /// Creates and stores the entries for copying files of this machine that are not in the
        /// library. Their tags are read first so they are placed like library files.
        /// </summary>
        public static Task<List<FileBase>> AddFilesAsync(IEnumerable<string> files, CopyTargetInfo targetInfo)
        {
            return Task.Run(() =>
            {
                var device = targetInfo.Device;
                var reorganizeManager = MoManager.Instance.ReorganizeManager;
                var entries = new List<FileBase>();
                var reservedPaths = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

                foreach (var sourcePath in files.Where(File.Exists))
                {
                    var entry = ReadFile(sourcePath, device);

                    string path;
                    if (!string.IsNullOrEmpty(targetInfo.TargetFolder))
                    {
                        path = FileUtils.GetFinalPath(device, Path.Combine(targetInfo.TargetFolder, Path.GetFileName(sourcePath)));
                    }
                    else if (entry is MediaFile)
                    {
                        entry.Path = sourcePath;
                        path = reorganizeManager.GetFilePathForCopy(entry, device);
                    }
                    else
                    {
                        var folder = RootDirectory.GetCommonFolder(device.AllRootDirectories.Select(d => d.FullPath));
                        path = FileUtils.GetFinalPath(device, Path.Combine(folder ?? "", Path.GetFileName(sourcePath)));
                    }

                    if (string.IsNullOrEmpty(path))
                    {
                        continue;
                    }

                    entries.Add(InitializeEntry(entry, device, ReservePath(device, path, reservedPaths), CreateHash(-1, sourcePath)));
                }

                MoManager.Instance.Data.AddAndSave(entries.ToArray());
                return entries;
            });
        }

        /// <summary>
        /// Reads a file of this machine as the scanner would: a media file with its tags, or an
        /// other file when it has none that can be read.
        /// </summary>
        private static FileBase ReadFile(string sourcePath, Device device)
        {
            try
            {
                var fileInfo = new LocalDeviceIO(device).GetFile(sourcePath);
                if (fileInfo.Length > 0)
                {
                    var tags = MoManager.Instance.TagsAnalyzer.ReadTags(fileInfo);
                    if (string.IsNullOrEmpty(tags.PureTitle))
                    {
                        tags.PureTitle = Path.GetFileNameWithoutExtension(sourcePath);
                        tags.TitleSuffix = null;
                    }

                    var file = TagsCollection.MusicTagsToFile(tags);
                    if (file is MediaFile mediaFile)
                    {
                        mediaFile.MediaType = tags.MediaType.ComputeMediaType(RootDirectory.Types.All);
                    }

                    if (file != null)
                    {
                        return file;
                    }
                }
            }
            catch (Exception e)
            {
                LogHelper.Info($"CopyJob: cannot read the tags of '{sourcePath}'", e);
            }

            return new OtherFile();
        }

        private static FileBase InitializeEntry(FileBase entry, Device device, string path, string hash)
        {
            entry.Collection = device.Collection;
            entry.Path = path;
            entry.Hash = hash;
            entry.AddedTime = TormeraIdGenerator.NewDate();
            entry.TemporaryStates = TemporaryStates.CopiedFileEntry;
            return entry;
        }

        /// <summary>
        /// Paths given out in one call are kept, so two files with the same name get two paths.
        /// </summary>
        private static string ReservePath(Device device, string path, HashSet<string> reservedPaths)
        {
            while (reservedPaths.Contains(path))
            {
                path = FileUtils.GetFinalPath(device, path, null, true);
            }

            reservedPaths.Add(path);
            return path;
        }

        public static string CreateHash(int sourceId, string sourcePath)
        {
            return HashPrefix + sourceId.ToString(CultureInfo.InvariantCulture) + "|" + sourcePath;
        }

        /// <summary>
        /// Reads the source of a copied file entry from its hash; false for any other hash.
        /// </summary>
        public static bool TryParseHash(string hash, out int sourceId, out string sourcePath)
        {
            sourceId = 0;
            sourcePath = null;

            if (hash == null || !hash.StartsWith(HashPrefix, StringComparison.Ordinal))
            {
                return false;
            }

            var rest = hash.Substring(HashPrefix.Length);
            var separator = rest.IndexOf('|');
            if (separator < 0 || !int.TryParse(rest.Substring(0, separator), NumberStyles.Integer, CultureInfo.InvariantCulture, out sourceId))
            {
                return false;
            }

            sourcePath = rest.Substring(separator + 1);
            return true;
        }

        /// <summary>
        /// The library file an entry is copied from; null for files outside the library or when it
        /// is gone.
        /// </summary>
        internal static FileBase GetSource(FileBase entry)
        {
            if (!TryParseHash(entry.Hash, out var sourceId, out var sourcePath) || sourceId < 0)
            {
                return null;
            }

            return MoManager.Instance.Data.AllFiles.FirstOrDefault(f => f.Id == sourceId && string.Equals(f.Path, sourcePath, StringComparison.OrdinalIgnoreCase));
        }

        #endregion

        /// <summary>
        /// Search results are not copied here: only a download can fetch them.
        /// </summary>
        protected override bool CanHandle(FileBase file)
        {
            return TryParseHash(file.Hash, out _, out _) && (GetSource(file) as MediaFile)?.IsSearchResult != true;
        }

        protected override bool OnHandleOneFile(FileItem fileItem)
        {
            var entry = fileItem.File;
            TryParseHash(entry.Hash, out var sourceId, out var sourcePath);

            string localPath = sourceId < 0 ? sourcePath : GetLocalCopy(GetSource(entry));
            if (string.IsNullOrEmpty(localPath) || !File.Exists(localPath))
            {
                fileItem.FailReason = FailReasons.MissingFile;
                return false;
            }

            var target = entry.FileInfo;
            DeviceWatcher.IgnorePath(entry.Path);
            if (target is IRealFileInfo realTarget)
            {
                DeviceWatcher.IgnorePath(realTarget.LocalPath);
            }

            target.Parent?.Create();
            new MoFileUploader(localPath, entry).SynchronizeNow();

            target = entry.FileInfo;
            long sourceLength = new FileInfo(localPath).Length;
            if (!target.Exists || target.Length != sourceLength)
            {
                // The path was free when the entry was made, so what is there is a broken copy.
                try
                {
                    if (target.Exists)
                    {
                        target.Delete();
                    }
                }
                catch (Exception e)
                {
                    LogHelper.Info($"CopyJob: cannot remove the incomplete copy '{entry.Path}'", e);
                }

                return false;
            }

            target.FileHash = null;
            entry.Size = target.Length;
            entry.ModifiedTime = target.LastModifiedTime;
            entry.ScanTime = DateTime.UtcNow;
            entry.Hash = target.FileHash;
            entry.TemporaryStates &= ~TemporaryStates.CopiedFileEntry;
            return true;
        }

        /// <summary>
        /// A path on this machine with the source's content: the file itself when it is a local
        /// file, otherwise a downloaded copy.
        /// </summary>
        private static string GetLocalCopy(FileBase source)
        {
            if (source == null)
            {
                return null;
            }

            if (source.FileInfo is IRealFileInfo real && File.Exists(real.LocalPath))
            {
                return real.LocalPath;
            }

            var downloader = source.GetDownloader();
            downloader.SynchronizeNow();
            return downloader.LocalPath;
        }

        /// <summary>
        /// An entry whose copy is given up is not a file, so it leaves the library.
        /// </summary>
        protected override void OnDropFile(FileItem fileItem)
        {
            var entry = fileItem.File;
            if (entry.TemporaryStates.HasFlag(TemporaryStates.CopiedFileEntry))
            {
                entry.TemporaryStates &= ~TemporaryState;
                MoManager.Instance.Data.Remove(entry, true);
            }
            else
            {
                base.OnDropFile(fileItem);
            }
        }
    }
}
