using System;
using MediaManager.Model;
using MediaManager.Scanning;
using BelsaTra.Utils;

namespace MediaManager.BackgroundJobs
{
    /// <summary>
    /// Reads the tags and file data of files again, e.g. after they were changed outside.
    /// </summary>
    public class RescanJob : BackgroundJob
    {
        public RescanJob(Device device) : base(device)
        {
        }

        public override TemporaryStates TemporaryState => TemporaryStates.ToBeRescanned;

        public override string Description => string.Format(GUIUtils.GetStringResource("BackgroundJobs_JobDescription_Rescan"), GetDeviceOrPluginName(Device));

        /// <summary>
        /// Rescans one file at once: a media file gets its tags read again, any file its size,
        /// time and hash. Returns false when the file is not on its device.
        /// </summary>
        public static bool RescanFile(FileBase file)
        {
            var fileInfo = file?.FileInfo;
            if (fileInfo == null || !fileInfo.Exists)
            {
                return false;
            }

            file.TemporaryStates |= TemporaryStates.Rescanning;
            try
            {
                if (file is MediaFile mediaFile && MoManager.Instance.ScanningManager.GetDeviceScanner(file.Device) is DeviceScanner scanner)
                {
                    scanner.RescanFile(mediaFile);
                }
                else
                {
                    fileInfo.FileHash = null;
                    file.Size = fileInfo.Length;
                    file.ModifiedTime = fileInfo.LastModifiedTime;
                    file.ScanTime = DateTime.UtcNow;
                    file.Hash = fileInfo.FileHash;
                }
            }
            finally
            {
                file.TemporaryStates &= ~TemporaryStates.Rescanning;
            }

            Data.MoData.SaveChanges(new EntityBase[] { file });
            return true;
        }

        protected override bool OnHandleOneFile(FileItem fileItem)
        {
            if (!RescanFile(fileItem.File))
            {
                fileItem.FailReason = FailReasons.MissingFile;
                return false;
            }

            return true;
        }
    }
}
