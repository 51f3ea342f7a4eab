/*
 * Works out where a media file belongs on a device and moves or copies it there. FindRule chooses
 * a naming rule and a base folder for each device and media type from RuleCollection, and falls
 * back to "Artist - Title". The rule's GetPath gives a relative name, and GetFilePath puts the
 * parent folder in front of it. OnMove and OnCopy then do the file work, after telling
 * DeviceWatcher to ignore the paths involved. Reorganize moves a file that is already on the
 * device and refreshes its IsRuleCompliant flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Text.RegularExpressions;
using TormeraItems;
using MediaManager.Exceptions;
using MediaManager.IO;
using MediaManager.Scanning;
using ManagedInterfaces;
using MediaManager.Model;
using System.IO;
using MediaManager.Utils;


namespace MediaManager.Reorganize
{
    public class ReorganizeManager
    {
        #region Properties

        public RuleCollection Rules { get; } = RuleCollection.Instance;

        #endregion //Properties

        #region Methods

        /// <summary>
        /// Places the converted file at itemData.currentFilePath on the device and sets
        /// mediaFile.Path. It tries a move first, then a copy followed by deleting the source. It
        /// returns false only when both the move and the copy fail.
        /// </summary>
        public bool AddFileFromPpq(MediaFile mediaFile, TormeraItemData itemData)
        {
            string currentPath = itemData.currentFilePath;

            string finalPath;

            string extension = Path.GetExtension(currentPath);

            // With a custom output folder, the rules are skipped: the name is DescriptionInPPQ
            // plus the converted file's extension.
            if (itemData.converterData.useCustomOutputFolder)
            {
                finalPath = FileUtils.GetFinalPath(mediaFile.Device, Path.Combine(itemData.converterData.customOutputFolderPath, itemData.DescriptionInPPQ + extension));
            }
            else
            {
                Rule rule = FindRule(mediaFile, out string parentPath);
                string relativePath = rule?.GetPath(mediaFile);
                LogHelper.Logger.Info($"AddFileFromPpq: rule = {rule?.Name}, relativePath = {relativePath}");
                string folderName = "";
                // For TEST sources, only the folder part of the rule's path is kept, and the file
                // name comes from the fallback chain below. For example, "Artist\Title" keeps
                // "Artist".
                if (itemData.sourceType == SourceType.TEST)
                {
                    folderName = Path.GetDirectoryName(relativePath);
                    relativePath = null;
                }
                if (string.IsNullOrEmpty(relativePath))
                {
                    string filename = itemData.originalFileData.desiredFilename;
                    if (string.IsNullOrEmpty(filename))
                    {
                        filename = Path.GetFileName(itemData.originalFileData.filePath);
                    }
                    if (string.IsNullOrEmpty(filename))
                    {
                        filename = Path.GetFileName(itemData.DescriptionInPPQ);
                    }
                    filename = Path.GetFileNameWithoutExtension(filename);
                    relativePath = Path.Combine(folderName, filename.AssureValidName());
                }

                relativePath += extension;

                finalPath = GetFilePath(mediaFile.Device,  mediaFile.MediaType, relativePath);
            }


            // The path is assigned before the move because OnMove and OnCopy read the destination
            // from the file object, not from a parameter.
            mediaFile.Path = FileUtils.GetFinalPath(mediaFile.Device, finalPath);
            LogHelper.Logger.Info($"AddFileFromPpq: Path = {mediaFile.Path}");

            if (OnMove(currentPath, mediaFile))
            {
                return true;
            }

            LogHelper.Logger.Info($"AddFileFromPpq: Move didn't succeed. Try to copy and delete instead.");
            // A failed delete of the source is only logged; the copy still counts as success.
            if (OnCopy(currentPath, mediaFile))
            {
                try
                {
                    File.Delete(currentPath);
                }
                catch (Exception e)
                {
                    LogHelper.Info($"Temp file '{currentPath}' cannot be deleted (will be removed later by PPQ)", e);
                }
                return true;
            }

            return false;
        }

        /// <summary>
        /// Names the copy with the device's rule for its media type, or with the original file name
        /// when the rule gives nothing. The extension always comes from originalPath.
        /// </summary>
        public bool CopyFile(MediaFile mediaFile, string originalPath)
        {
            var rule = FindRule(mediaFile, out string parentPath);
            string relativePath = rule?.GetPath(mediaFile);

            if (string.IsNullOrEmpty(relativePath))
            {
                relativePath = FileUtils.AssureValidName(Path.GetFileNameWithoutExtension(originalPath));
            }

            string extension = Path.GetExtension(originalPath);
            relativePath += extension;

            mediaFile.Path = FileUtils.GetFinalPath(mediaFile.Device, GetFilePath(mediaFile.Device, mediaFile.MediaType, relativePath));
            return OnCopy(originalPath, mediaFile);
        }
        public bool CopyFile(OtherFile file, string originalPath)
        {
            return false;
        }

        /// <summary>
        /// Builds a new file object of the same kind, copies the source's data into it and attaches
        /// it to the target device's collection. It returns null when the copy fails. Types other
        /// than MediaFile and OtherFile throw.
        /// </summary>
        public FileBase CopyFile(FileBase file, Device device, string targetFolder)
        {
            FileBase newFile;

            if (file is MediaFile)
            {
                newFile = new MediaFile();
            }
            else if (file is OtherFile)
            {
                newFile = new OtherFile();
            }
            else
            {
                throw new MoNotImplementedException();
            }

            file.CopyTo(newFile);
            newFile.Collection = device.Collection;
            if (!string.IsNullOrEmpty(targetFolder))
            {
                // With a target folder, the file keeps its current file name and no rule is
                // applied.
                newFile.Path = FileUtils.GetFinalPath(device, Path.Combine(targetFolder, Path.GetFileName(newFile.Path)));
            }
            else
            {
                newFile.Path = GetFilePathForCopy(file, device);
            }
            if (OnCopy(file, newFile))
            {
                return newFile;
            }
            return null;
        }

        public Rule FindRule(MediaFile file, out string folderPath)
        {
            return FindRule(file.Device, file.MediaType, out folderPath);
        }

        /// <summary>
        /// A null device gives the default rule and a null folder. If the rule lookup returns null
        /// or throws, folderPath is set to the device's audio or video base folder, even for a
        /// read-only device, and "Artist - Title" is returned.
        /// </summary>
        public Rule FindRule(Device device, MediaTypes mediaType, out string folderPath)
        {
            if (device == null)
            {
                LogHelper.Logger.Error($"Cannot find rule for media type '{mediaType}' because the device is NULL");
                folderPath = null;
                return Rules["Artist - Title"];
            }
            try
            {
                Rule rule = OnFindRule(device, mediaType, out folderPath);
                if (rule == null)
                {
                    LogHelper.Logger.Error($"Cannot find rule for media type '{mediaType}', device '{device.Name}'");
                }
                else
                {
                    return rule;
                }
            }
            catch (Exception e)
            {
                folderPath = null;
                LogHelper.Error($"Cannot find rule for media type '{mediaType}', device '{device.Name}'", e);
            }
            if (mediaType.IsAudio() && device.AudioBaseFolder != null)
            {
                folderPath = device.AudioBaseFolder.FullPath;
            }
            else if (mediaType.IsVideo() && device.VideoBaseFolder != null)
            {
                folderPath = device.VideoBaseFolder.FullPath;
            }
            return Rules["Artist - Title"];
        }

        /// <summary>
        /// Audio uses the audio base folder and MusicSimpleRuleName, and video uses the video base
        /// folder and MoviesSimpleRuleName. Without the simple configuration, an OutputFolders
        /// entry for the exact media type overrides both. For example, base "D:\Music" with output
        /// path "Podcasts" gives "D:\Music\Podcasts" and that entry's rule. Read-only devices get
        /// no rule.
        /// </summary>
        private Rule OnFindRule(Device device, MediaTypes mediaType, out string folderPath)
        {
            folderPath = null;
            if (device.IsReadOnly)
            {
                return null;
            }
            string ruleName = null;
            if (mediaType.IsAudio() && device.AudioBaseFolder != null)
            {
                folderPath = device.AudioBaseFolder.FullPath;
                ruleName = device.MusicSimpleRuleName;
                if (!device.HasSimpleCfgAudio && device.OutputFolders.TryGetValue(mediaType, out Device.OutputFolder outputFolder))
                {
                    folderPath = Path.Combine(folderPath, outputFolder.Path);
                    ruleName = outputFolder.RuleName;
                }
            }
            else if (mediaType.IsVideo() && device.VideoBaseFolder != null)
            {
                folderPath = device.VideoBaseFolder.FullPath;
                ruleName = device.MoviesSimpleRuleName;
                if (!device.HasSimpleCfgVideo && device.OutputFolders.TryGetValue(mediaType, out Device.OutputFolder outputFolder))
                {
                    folderPath = Path.Combine(folderPath, outputFolder.Path);
                    ruleName = outputFolder.RuleName;
                }
            }

            return Rules[ruleName];
        }

        public string GetFilePath(Device device, MediaTypes mediaType, string relativePath)
        {
            // FindRule is called only for its parent folder; the rule it returns is not used here.
            FindRule(device, mediaType, out string parentPath);
            relativePath = FileUtils.AssureValidPath(relativePath);
            // Without a parent folder the path stays as the rule gave it. A path that already
            // starts with the parent folder is kept as it is, so it is not nested twice.
            return parentPath == null || relativePath.StartsWith(parentPath, StringComparison.OrdinalIgnoreCase)
                     ? relativePath
                     : Path.Combine(parentPath, relativePath);
        }

        /// <summary>
        /// A rule passed in replaces the device's rule for naming, but the parent folder always
        /// comes from the device's own lookup. The fallback path is the current path without its
        /// extension.
        /// </summary>
        public string GetFilePathWithoutExtension(MediaFile file, Rule rule = null)
        {
            Rule used = FindRule(file, out string parentPath);
            rule = rule ?? used;
            string path = file.Path;
            // Without a rule or a parent folder, or when the rule gives no path (e.g. it is
            // invalid), the current path is used below, so such a file maps to itself.
            string relativePath = parentPath == null ? null : rule?.GetPath(file);

            if (string.IsNullOrEmpty(relativePath))
            {
                if (rule != null)
                {
                    LogHelper.Logger.Info($"Empty path found for file '{path}', rule '{rule.InvalidText}'");
                }
                string extension = Path.GetExtension(path);
                // Example: "D:\Music\a.mp3" becomes "D:\Music\a".
                return path.Substring(0, path.Length - extension.Length);
            }

            return FileUtils.AssureValidPath(Path.Combine(parentPath, relativePath));
        }

        /// <summary>
        /// Keeps the file's current extension, so a rule changes only folder and name.
        /// </summary>
        public string GetFilePath(MediaFile file, Rule rule = null)
        {
            string extension = Path.GetExtension(file.Path);
            return GetFilePathWithoutExtension(file, rule) + extension;
        }

        /// <summary>
        /// Media files are named by the target device's rule for their type. Other files keep their
        /// path relative to the common folder of the source device's roots, placed under the common
        /// folder of the target's roots. Null is returned when the file lies outside the source
        /// common folder.
        /// </summary>
        public string GetFilePathForCopy(FileBase sourceFile, Device targetDevice, bool? fileExists = null)
        {
            if (sourceFile is MediaFile mediaFile)
            {
                string relativePath = FindRule(targetDevice, mediaFile.MediaType, out string parentPath)?.GetPath(mediaFile);

                if (string.IsNullOrEmpty(relativePath))
                {
                    relativePath = FileUtils.AssureValidName(Path.GetFileNameWithoutExtension(sourceFile.Path));
                }

                relativePath += Path.GetExtension(sourceFile.Path);
                return FileUtils.GetFinalPath(targetDevice, GetFilePath(targetDevice, mediaFile.MediaType, relativePath), fileExists: fileExists);
            }
            else
            {
                string sourceParentFolder = RootDirectory.GetCommonFolder(sourceFile.Device.AllRootDirectories.Select(d => d.FullPath));
                if (!sourceFile.Path.StartsWith(sourceParentFolder, StringComparison.OrdinalIgnoreCase))
                {
                    return null;
                }
                string relativePath = sourceFile.Path.Substring(sourceParentFolder.Length);
                string targetParentFolder = RootDirectory.GetCommonFolder(targetDevice.AllRootDirectories.Select(d => d.FullPath));
                return FileUtils.GetFinalPath(targetDevice, Path.Combine(targetParentFolder, relativePath), fileExists: fileExists);
            }
        }

        /// <summary>
        /// Read-only devices and files of Unknown type always count as organized. Otherwise the
        /// path must start with the rule's path, ignoring case, and may add only "_" and digits
        /// before the extension. For example, with rule path "D:\M\A\B", "D:\M\A\B_2.mp3" leaves
        /// "_2" and matches, while "D:\M\A\Bonus.mp3" leaves "onus" and does not.
        /// </summary>
        public bool IsFileOrganized(MediaFile file, Rule rule = null)
        {
            if (file.Device.IsReadOnly || file.MediaType == MediaTypes.Unknown)
            {
                return true;
            }
            string newPath = GetFilePathWithoutExtension(file, rule);
            if (file.Path.StartsWith(newPath, StringComparison.OrdinalIgnoreCase))
            {
                string endPath = Path.GetFileNameWithoutExtension(file.Path.Substring(newPath.Length));
                return endPath.Length == 0 || Regex.IsMatch(endPath, @"^_[\d]+$");
            }

            return false;
        }

        /// <summary>
        /// Results are NothingChanged when the final path equals the current one ignoring case,
        /// Success after a move, and Fail otherwise. IsRuleCompliant is then recomputed against the
        /// device's own rule, not the rule argument, and listeners are notified in every case.
        /// </summary>
        public ReorganizeResults Reorganize(MediaFile file, Rule rule = null)
        {
            ReorganizeResults result;
            string finalPath = FileUtils.GetFinalPath(file.Device, GetFilePath(file, rule), file.Path);
            if (finalPath?.Equals(file.Path, StringComparison.OrdinalIgnoreCase) == true)
            {
                result = ReorganizeResults.NothingChanged;
            }
            else if (OnMove(file, finalPath))
            {
                file.Path = finalPath;
                result = ReorganizeResults.Success;
            }
            else
            {
                result = ReorganizeResults.Fail;
            }
            file.IsRuleCompliant = IsFileOrganized(file);
            file.Notify();
            return result;
        }

        /// <summary>
        /// Copies a local file to the target by uploading it synchronously; the parent folder is
        /// created first. Any exception is logged and turns into false.
        /// </summary>
        private bool OnCopy(string sourcePath, FileBase file)
        {
            IFileInfo fi = file.FileInfo;
            if (string.IsNullOrEmpty(sourcePath) || string.IsNullOrEmpty(fi?.Path))
            {
                return false;
            }
            try
            {
                DeviceWatcher.IgnorePath(file.Path);
                fi.Parent.Create();
                var uploader = new MoFileUploader(sourcePath, file);
                uploader.SynchronizeNow();
                return true;
            }
            catch (Exception e)
            {
                MoManager.Logger.Error($"Cannot copy the file '{sourcePath}' to {file.Path}", e);
                return false;
            }
        }

        /// <summary>
        /// Works only when the target has a real local path. Otherwise it returns false, and
        /// AddFileFromPpq falls back to copying. File.Move fails when the destination already
        /// exists, and that failure also returns false.
        /// </summary>
        private bool OnMove(string sourcePath, FileBase file)
        {
            if (!(file.FileInfo is IRealFileInfo fi) || string.IsNullOrEmpty(sourcePath) || string.IsNullOrEmpty(fi.LocalPath))
            {
                return false;
            }
            try
            {
                DeviceWatcher.IgnorePath(fi.LocalPath);
                fi.Parent.Create();
                File.Move(sourcePath, fi.LocalPath);
                return true;
            }
            catch (Exception e)
            {
                MoManager.Logger.Error($"Cannot move the file '{sourcePath}' to {file.Path}", e);
                return false;
            }
        }

        /// <summary>
        /// Copies in two steps: the source's downloader first fetches it to a local path, then an
        /// uploader writes that local copy to the target.
        /// </summary>
        private bool OnCopy(FileBase source, FileBase target)
        {
            IFileInfo fi = target.FileInfo;
            if (string.IsNullOrEmpty(fi?.Path))
            {
                return false;
            }
            try
            {
                DeviceWatcher.IgnorePath(target.Path);
                fi.Parent.Create();
                IMoFileSynchronizer downloader = source.GetDownloader();
                downloader.SynchronizeNow();
                var uploader = new MoFileUploader(downloader.LocalPath, target);
                uploader.SynchronizeNow();

                return true;
            }
            catch (Exception e)
            {
                MoManager.Logger.Error($"Cannot copy the file '{source.Path}' to {target.Path}", e);
                return false;
            }
        }

        private bool OnMove(MediaFile file, string finalPath)
        {
            IFileInfo fi = file.FileInfo;
            if (string.IsNullOrEmpty(fi.Path) || string.IsNullOrEmpty(finalPath))
            {
                return false;
            }
            try
            {
                // Both the old and the new path are ignored by the watcher, so the move itself is
                // not picked up as an external change.
                DeviceWatcher.IgnorePath(fi.Path);
                DeviceWatcher.IgnorePath(finalPath);
                file.Device.IO.GetFile(finalPath).Parent.Create();
                fi.MoveTo(finalPath);
                return true;
            }
            catch (Exception e)
            {
                MoManager.Logger.Error($"Cannot move the file '{fi.Path}' to {finalPath}", e);
                return false;
            }
        }

        #endregion // Methods
    }
}
