/*
 * Imports one finished item file into the media collection as a queued job. startJob checks for a
 * primary device, resets progress and state, picks the status text and hands the job to JobsQueue,
 * whose loop later calls Run. Run delegates to OnRun, which either moves the file into a custom
 * output folder or adds it to the target device's collection, rescans it, merges search-result
 * tags and raises new-file counters. The outcome sets jobState and is passed on to the managed
 * item.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TormeraItems;
using MediaManager.IO;
using MediaManager.Model;
using MediaManager.Scanning;
using MediaManager.Utils;
using MediaManager.ViewModel;
using PostProcessing;
using SearchMusic;

namespace MediaManager.Jobs
{
  public class ImportTormeraFileJob : PPQJob
  {
        private readonly TormeraItemData itemData;
        private readonly ManagedTormeraItemState tormeraItem;
        private readonly List<int> duplicateFilesList;
    private JobStateType jobState;
    private bool shouldStopJob;
    private string status;
    private string toolTip;

    public ImportTormeraFileJob(TormeraItemData itemData, ManagedTormeraItemState tormeraItem,
      List<int> duplicateFilesList)
    {
      this.itemData = itemData;
      this.tormeraItem = tormeraItem;
      this.duplicateFilesList = duplicateFilesList;
    }

        public TormeraItemData ItemData
        {
            get { return itemData; }
        }

        /// <summary>
        /// Fraction of completion; getJobProgress multiplies it by 100 and truncates, so 0.257
        /// reports as 25.
        /// </summary>
        public double Progress { get; set; }

        public override JobStateType getState()
    {
      return jobState;
    }

        public override bool startJob()
    {
      // Without a primary device the job is marked failed right away, the managed item is told
      // why, and nothing is enqueued.
      var device = MoManager.Instance.DeviceManager.PrimaryDevice;
      if (device == null)
      {
        SetJobIsFailed("cannot get the primary device");
        return false;
      }

      Progress = 0;
      shouldStopJob = false;
      jobState = JobStateType.job_started;

      // Only the offline CD and DVD types show "Uploading"; every other device type shows
      // "Copying".
      switch (device.Type)
      {
        case DeviceTypes.iPods:
        case DeviceTypes.iPhone:
        case DeviceTypes.WMP:
        case DeviceTypes.Charger:
          status = "Copying";
          toolTip = "Copying finished files to output folders";
          break;
        case DeviceTypes.OfflineCd:
        case DeviceTypes.OfflineDvd:
          status = "Uploading";
          toolTip = "Uploading finished files to output folders";
          break;
        default:
          status = "Copying";
          toolTip = "Copying finished files to output folders";
          break;
      }

      // Returns at once; the import itself runs later, in queue order, when the queue's background
      // loop calls Run.
      MoManager.Instance.JobsQueue.ImportTormeraFile(this);
      return true;
    }

        public override bool stopJob()
    {
      shouldStopJob = true;
      return true;
    }

        public override void getJobProgress(PPQJobProgressInfo info)
    {
      info.statusText = status;
      info.tooltipText = toolTip;
      info.progress = (int) (Progress*100);
    }

        private void SetJobIsFinished()
    {
      jobState = JobStateType.job_finished;

      var item = tormeraItem?.getMedialoadItem();
      item?.CompletedExporting();
    }

        private void SetJobIsFailed(string reason)
    {
      jobState = JobStateType.job_failed;

      var item = tormeraItem?.getMedialoadItem();
      item?.setFailedExporting(reason);
    }

        /// <summary>
        /// Called by JobsQueue; an exception from OnRun is logged and turned into a failure
        /// carrying its message, so it does not escape into the queue's loop.
        /// </summary>
        public void Run()
    {
      try
      {
        var success = OnRun(out string failReason);

        if (success)
          SetJobIsFinished();
        else
          SetJobIsFailed(failReason);
      }
      catch (Exception ex)
      {
        MoManager.Logger.Error("Error in ImportTormeraFileJob.Run", ex);
        SetJobIsFailed("Runtime exception: " + ex.Message);
      }
    }

    private bool OnRun(out string failReason)
    {
      failReason = null;
            var srcFile = itemData.currentFilePath;

            LogHelper.Logger.Info($"Started to add item {itemData.DescriptionInPPQ} (ID: {itemData.tormeraID}, SourceType: {itemData.sourceType}) to MO");

      // An empty path or a file no longer on disk fails the job with "Missing File" before any
      // device lookup.
      if (string.IsNullOrEmpty(srcFile)  ||  !File.Exists(srcFile))
      {
        failReason = "Missing File";
        return false;
      }

      var moManager = MoManager.Instance;

      // Falls back to the primary device when no known device has the item's target id.
      var device = moManager.DeviceManager.AllDevices.FirstOrDefault(d => d.Id == ItemData.TargetDeviceId) ??
                   moManager.DeviceManager.PrimaryDevice;

      // The custom folder route is taken only when the converter asks for one and none of the
      // device's root directory strings contains the folder's normalized path; otherwise the file
      // goes through the normal collection import.
      bool isCustomIONeeded =
          itemData.converterData.useCustomOutputFolder 
          && !device.AllRootDirectories.Any(d => d.Contains(itemData.converterData.customOutputFolderPath.ToNormalizedString()));

      if (isCustomIONeeded)
        return OnCopyToCustomFolder(out failReason);


      // Reuses the media file already created for this item's download, if there is one; otherwise
      // a new one is placed in the device's collection before the item data is copied in.
      var mediaFile = moManager.BackgroundJobs.GetDownloadingMediaFile(tormeraItem) ?? new MediaFile
      {
          Collection = device.Collection
      };
      AudialsItemDataHelper.UpdateMediaFile(itemData, mediaFile);
      mediaFile.Session = moManager.Data.GetSession(itemData.sessionID);

      // The device is reached through the collection, so the collection is reassigned once from
      // the chosen device before failing with "Device is NULL".
      if (mediaFile.Device == null)
      {
        LogHelper.Logger.Error($"The device is NULL, use instead device: {device}");
        mediaFile.Collection = device.Collection;

        if (mediaFile.Device == null)
        {
          LogHelper.Logger.Error("The device is still NULL, Collections and Devices not linked correctly");
          failReason = "Device is NULL";
          return false;
        }
      }

          // Every later step runs only when the reorganize manager accepted the file; otherwise
          // the job fails.
          var reorganizeOk = moManager.ReorganizeManager.AddFileFromPpq(mediaFile, itemData);
      
      if (reorganizeOk)
      {
        // tell Scanner to rescan media files - otherwise meta data of file would get lost
        (moManager.ScanningManager.GetDeviceScanner(device) as DeviceScanner)?.RescanFile(mediaFile);

        // search results must be deleted but the meta tags must be kept, so we need to keep a copy
        var searchResultUid = DuplicatesHelper.GetSearchResultUid(mediaFile);
        // A matching search-result entry, found by the uid derived from the file, exchanges tags
        // with the new file in both directions and is then refreshed.
        var resultItem = moManager.DataVm.AllFiles.OfType<MediaFileVm>()
          .FirstOrDefault(f => f.IsSearchResult && f.SearchResultUid == searchResultUid);
        if (resultItem != null)
        {
          resultItem.Entity.MergeSearchResultTags(mediaFile);
          mediaFile.MergeMusicTags(resultItem.Entity);
          resultItem.NotifyUpdated();
        }

        // The file browser count always rises; the Mae tab or the Music tab rises by file type,
        // and so does every playlist set to append new recordings.
        moManager.FileBrowserTabVm.NewFilesCount++;
        if (mediaFile.IsMae)
          moManager.MaeTabVm.NewFilesCount++;
        else if (mediaFile.IsMusic)
          moManager.MusicTabVm.NewFilesCount++;

        moManager.MiniPlayerVm.AllPlaylists
          .Where(p => p.Playlist.AppendNewRecordings)
          .ForEach(p => p.NewFilesCount++);

        moManager.AddFiles(mediaFile);


        if (mediaFile.SourceType == SourceType.smEAZELString  ||  mediaFile.SourceType == SourceType.smFOLiAGEString)
        {
          TormeraComponents.TormeraKernelBase.Features.getAudioCutter()?.SaveACStreams();
        }

        (moManager.DataVm.GetVm(mediaFile) as MediaFileVm)?.NotifyUpdated();
        TormeraComponents.UserDataEvents.NewMoFile(mediaFile);

        return true;
      }
      else
      {
        failReason = "File cannot be added to media collection";
      }

      return false;
    }

    /// <summary>
    /// Target name is DescriptionInPPQ plus the source extension, e.g. "Track" and "a.mp3" give
    /// folder\Track.mp3, then passed through GetFinalPath for the PC device. A move is tried first;
    /// if it throws, copy-then-delete is tried, and only that second failure is logged and
    /// reported.
    /// </summary>
    private bool OnCopyToCustomFolder(out string failReason)
    {
      failReason = null;

      var folder = itemData.converterData.customOutputFolderPath;
      var dst = Path.Combine(folder, itemData.DescriptionInPPQ + Path.GetExtension(itemData.currentFilePath));
      dst = FileUtils.GetFinalPath(MoManager.Instance.DeviceManager.PcDevice, dst);

      try
      {
        Directory.CreateDirectory(folder);
        File.Move(itemData.currentFilePath, dst);
        return true;
      }
      catch (Exception) {}

      try
      {
        File.Copy(itemData.currentFilePath, dst);
        File.Delete(itemData.currentFilePath);
        return true;
      }
      catch (Exception ex)
      {
        LogHelper.Error($"Cannot import file to custom folder '{folder}'", ex);

        failReason = $"File cannot be added to custom folder '{folder}'";
      }

      return false;
    }
  }
}
