using AudialsItems;
using MediaManager.Model;
using BelsaTra.Utils;

namespace MediaManager.BackgroundJobs
{
    /// <summary>
    /// Copies search results to a device. A search result is a stream of a web source, so only
    /// the program's recording engine can fetch it; the finished recording is handed back to the
    /// module, which then fills the entry of the file being downloaded (see GetMediaFile).
    /// </summary>
    public class DownloadJob : BackgroundJob
    {
        public DownloadJob(Device device) : base(device)
        {
        }

        public override TemporaryStates TemporaryState => TemporaryStates.ToBeCopied;

        public override string Description => string.Format(GUIUtils.GetStringResource("BackgroundJobs_JobDescription_Download"), GetDeviceOrPluginName(Device));

        /// <summary>
        /// The entry of the search result being downloaded now, which the recording of the given
        /// item fills; null when no download is running.
        /// </summary>
        public MediaFile GetMediaFile(ManagedAudialsItemState audialsItem)
        {
            if (audialsItem == null)
            {
                return null;
            }

            var item = Vm.CurrentFileItem;
            return item != null && item.State == FileStates.Running ? item.File as MediaFile : null;
        }

        protected override bool CanHandle(FileBase file)
        {
            return CopyJob.TryParseHash(file.Hash, out _, out _) && (CopyJob.GetSource(file) as MediaFile)?.IsSearchResult == true;
        }

        protected override bool OnHandleOneFile(FileItem fileItem)
        {
            var source = CopyJob.GetSource(fileItem.File) as MediaFile;
            if (source == null)
            {
                fileItem.FailReason = FailReasons.MissingFile;
                return false;
            }

            // The stream can only be fetched by the program's recording engine, which is not part
            // of this module.
            fileItem.ErrorMessage = $"'{source.Path}' can only be downloaded by the recording engine of the program";
            LogHelper.Logger.Info("DownloadJob: " + fileItem.ErrorMessage);
            return false;
        }

        /// <summary>
        /// A download that is given up leaves no entry behind.
        /// </summary>
        protected override void OnDropFile(FileItem fileItem)
        {
            var entry = fileItem.File;
            entry.TemporaryStates &= ~TemporaryState;
            if (entry.TemporaryStates.HasFlag(TemporaryStates.CopiedFileEntry))
            {
                MoManager.Instance.Data.Remove(entry, true);
            }
            else
            {
                base.OnDropFile(fileItem);
            }
        }
    }
}
