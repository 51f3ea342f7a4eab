using System.Collections.Concurrent;
using System.Collections.Generic;
using MediaManager.Model;
using MediaManager.Reorganize;
using BelsaTra.Utils;

namespace MediaManager.BackgroundJobs
{
    /// <summary>
    /// Moves and renames media files after the naming rules of their device, or after the rule
    /// chosen for them.
    /// </summary>
    public class ReorderJob : BackgroundJob
    {
        /// <summary>
        /// The rule chosen for each file; files without one follow their device's rules.
        /// </summary>
        private static readonly ConcurrentDictionary<FileBase, Rule> rules = new ConcurrentDictionary<FileBase, Rule>();

        public ReorderJob(Device device) : base(device)
        {
        }

        public override TemporaryStates TemporaryState => TemporaryStates.ToBeReordered;

        public override string Description => string.Format(GUIUtils.GetStringResource("BackgroundJobs_JobDescription_Reorder"), GetDeviceOrPluginName(Device));

        /// <summary>
        /// Registers the rule the files are to be reordered with; a null rule means the device's
        /// rules.
        /// </summary>
        public static void AddFiles(IEnumerable<MediaFile> files, Rule rule)
        {
            foreach (var file in files)
            {
                if (rule == null)
                {
                    rules.TryRemove(file, out _);
                }
                else
                {
                    rules[file] = rule;
                }
            }
        }

        protected override bool CanHandle(FileBase file)
        {
            return file is MediaFile;
        }

        protected override bool OnHandleOneFile(FileItem fileItem)
        {
            var mediaFile = (MediaFile)fileItem.File;
            rules.TryGetValue(mediaFile, out var rule);

            var fileInfo = mediaFile.FileInfo;
            if (fileInfo == null || !fileInfo.Exists)
            {
                fileItem.FailReason = FailReasons.MissingFile;
                return false;
            }

            var result = MoManager.Instance.ReorganizeManager.Reorganize(mediaFile, rule);
            if (result == ReorganizeResults.Fail)
            {
                return false;
            }

            rules.TryRemove(mediaFile, out _);
            return true;
        }

        protected override void OnDropFile(FileItem fileItem)
        {
            rules.TryRemove(fileItem.File, out _);
            base.OnDropFile(fileItem);
        }
    }
}
