using System.Linq;
using TormeraComponents.ItemDisplayAndPlayer;
using MediaManager.Model;
using MediaManager.Scanning;
using BelsaTra.Utils;

namespace MediaManager.BackgroundJobs
{
    /// <summary>
    /// Deletes files from their device and removes them from the library. A file that is already
    /// gone from the device is only removed from the library.
    /// </summary>
    public class DeleteJob : BackgroundJob
    {
        public DeleteJob(Device device) : base(device)
        {
        }

        public override TemporaryStates TemporaryState => TemporaryStates.ToBeDeleted;

        public override string Description => string.Format(GUIUtils.GetStringResource("BackgroundJobs_JobDescription_Delete"), GetDeviceOrPluginName(Device));

        /// <summary>
        /// Stops the player when one of the files may be held open by it, i.e. when a media file
        /// with storage on this machine is among them.
        /// </summary>
        public static void StopPlayingIfNeeded(params FileBase[] files)
        {
            if (files.OfType<MediaFile>().Any(f => f.Device?.IsReal == true && !f.IsSearchResult))
            {
                ItemDisplayAndPlayerBusinessLogic.Instance.Stop();
            }
        }

        protected override bool OnHandleOneFile(FileItem fileItem)
        {
            var file = fileItem.File;
            file.TemporaryStates |= TemporaryStates.DuringFileDeletion;

            var fileInfo = file.FileInfo;
            if (fileInfo != null && fileInfo.Exists)
            {
                StopPlayingIfNeeded(file);
                DeviceWatcher.IgnorePath(fileInfo.Path);
                fileInfo.Delete();
            }

            // The state goes with the entry; nothing is left to store for it.
            file.TemporaryStates &= ~TemporaryState;
            MoManager.Instance.Data.Remove(file, true);
            return true;
        }

        protected override void OnDropFile(FileItem fileItem)
        {
            fileItem.File.TemporaryStates &= ~TemporaryStates.DuringFileDeletion;
            base.OnDropFile(fileItem);
        }
    }
}
