/*
 * Loads a device's track index into the local media data as media files, and can drop stored files
 * of that device's collection that the index no longer lists. ScanAsync turns off the device's
 * index uploader while OnScanAsync runs. It turns the uploader back on and finishes Progress
 * afterwards, even if the scan throws. OnScanAsync stops early for anonymous accounts or when no
 * index comes back, and only then touches the data store.
 */
using AudialsComponents;
using AudialsComponents.AudialsSessions;
using jData.media;
using MediaManager.API;
using MediaManager.Config;
using MediaManager.Model;
using MediaManager.Progress;
using MediaManager.Scanning;
using System;
using System.Linq;
using System.Threading.Tasks;
using MediaManager.Data;

namespace MediaManager.Mbs
{
    internal class MbsDeviceScanner: IDeviceScanner
    {

        private readonly Device device;
        private readonly MoManager moManager;
        private readonly IndexUploader indexUploader;

        public bool RemoveOldFiles { get; set; } = true;

        public ProgressItem Progress { get; private set; } = new AutoIncrementProgressItem();

        public MbsDeviceScanner(Device device, MoManager moManager)
        {
            this.device = device ?? throw new ArgumentNullException(nameof(device));
            this.moManager = moManager;

            // The uploader is fetched once here, so every later scan enables and disables this
            // same instance.
            indexUploader = moManager.MbsOperations.GetOrCreateIndexUploader(device);
        }

        public Device Device => device;

        public void ResetProgress()
        {
            // This assigns a new item instead of clearing the old one, so anyone still holding the
            // previous Progress keeps seeing its final state.
            Progress = new AutoIncrementProgressItem();
        }

        public async Task ScanAsync()
        {
            // The uploader stays off while files are added and removed, and the finally block
            // turns it back on.
            indexUploader.IsEnabled = false;

            try
            {
                await OnScanAsync();
            }
            finally
            {
                indexUploader.IsEnabled = true;

                Progress.Finish();
            }
        }

        protected virtual async Task OnScanAsync()
        {
            if (AudialsSession.Instance.CurrentAccount.IsAnonymous)
                return;

            var data = moManager.Data;
            var index = await AudialsApiHelper.GetIndexAsync(device.MbsId);
            if (index == null)
                return;

            // ToArray makes the conversion run once, so the same instances are both added and used
            // in the Except comparison below.
            var files = index.insTracks.Select(CreateMediaFile).ToArray();

            data.Add(files);

            if (RemoveOldFiles)
            {
                // Files are matched by identifier, so a stored file whose id is in the fresh index
                // is kept even if it is a different object.
                var filesToDelete = data.GetFiles(device.Collection).Except(files, EntityBase.IdentifierComparer).ToArray();

                UserDataEvents.DeleteMoFiles(filesToDelete, "Rescan");
                moManager.MusicOrganizer.DeleteFiles(filesToDelete, false, false);
            }

            await data.SaveChangesAsync(Progress);
        }

        private MediaFile CreateMediaFile(MediaAPIFullTrackData t)
        {
            var mediaFile = MbsUtils.ConvertToMediaFile(t);
            mediaFile.Collection = device.Collection;

            // Labs devices get their own source type; all other device types keep what the
            // converter set.
            if (device.Type == MoDevice.DeviceType.Labs)
                mediaFile.SourceType = AudialsItems.SourceType.Add_GeneratedFromImage;

            return mediaFile;
        }
    }
}
