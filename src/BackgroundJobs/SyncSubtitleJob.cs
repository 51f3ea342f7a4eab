/*
 * Runs a background job that aligns a video's subtitle files to the video with ffsubsync and
 * stores the result back on the file. Each MediaFile becomes a SyncSubtitleFileItem. That item
 * reads the subtitle list from the video's serialized XML, creates one progress item for each
 * subtitle marked ToBeSynchronized, and calls Sync for each one. A successful Sync points the
 * subtitle at the synced output file, and the item then clears the flag and writes the whole list
 * back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using AudialsComponents;
using GlobalPlayer;
using log4net;
using ManagedInterfaces;
using MediaManager.Model;
using MediaManager.Progress;
using BelsaTra.Utils;

namespace MediaManager.BackgroundJobs
{
    public class SyncSubtitleJob : BackgroundJob
    {
        public SyncSubtitleJob(Device device) : base(device)
        {
        }

        public override TemporaryStates TemporaryState => TemporaryStates.ToBeSynced;

        public override string Description => string.Format(GUIUtils.GetStringResource("BackgroundJobs_JobDescription_SyncSubtitle"), GetDeviceOrPluginName(Device));

        protected override bool OnHandleOneFile(FileItem fileItem)
        {
            var item = fileItem as SyncSubtitleFileItem;
            // Items that are not subtitle items count as failures.
            return item != null && item.Run(Vm);
        }

        protected override void OnUpdateVm()
        {
            // Shows the job once it has any file item. Visibility is not reset here.
            if (fileItems.Count >= 1)
                Vm.IsVisible = true;

            base.OnUpdateVm();
        }

        protected override FileItem CreateFileItem(FileBase file)
        {
            var mediaFile = file as MediaFile;
            // Non-media files get the base item, which OnHandleOneFile then rejects.
            if (mediaFile != null)
                return new SyncSubtitleFileItem(this, mediaFile);

            return base.CreateFileItem(file);
        }

        static readonly ILog logger = LogManager.GetLogger("SyncSubtitleJob");

        public static bool Sync(SubtitleFile subtitleFile, IMoProgressItem progress)
        {
            try
            {
                // ffmpeg and ffsubsync.exe are looked up in the current directory. Example
                // OutputPath: movie.en.srt becomes movie.en._sync.srt, because ChangeExtension
                // adds the period itself.
                var info = new SubtitleSyncInfo
                           {
                               FFMpegFolderPath = Environment.CurrentDirectory,
                               FFSubsyncPath = Path.Combine(Environment.CurrentDirectory, "ffsubsync.exe"),
                               InputPath = subtitleFile.FilePath,
                               MoviePath = subtitleFile.MediaFile.Path,
                               OutputPath = Path.ChangeExtension(subtitleFile.FilePath, "_sync.srt"),
                               LogPath = Path.Combine(GenUtils.GetLogFolder(), "ffsubsync_log.txt")
                           };

                // Output left over from an earlier run is removed, so the existence check after
                // synchronizing reflects this run only.
                if (File.Exists(info.OutputPath))
                    File.Delete(info.OutputPath);
                AudialsKernelBase.Features.createSubtitlesAutotagger().Synchronize(info, progress);
                // Checked inside the try, so anything it throws is logged and turns into false.
                progress.CheckStopOrPaused();

                // No output file means the sync failed. The original subtitle is left untouched in
                // that case.
                if (!File.Exists(info.OutputPath))
                    return false;

                //delete original subtitle
                try
                {
                    // A failed delete of the original is ignored, and the subtitle still switches
                    // to the synced file.
                    File.Delete(subtitleFile.FilePath);
                }
                catch (Exception)
                { }

                //change path to output subtitle
                subtitleFile.FilePath = info.OutputPath;

                //get text from this output subtitle
                subtitleFile.Text = MediaPlayerNET.Instance.GetFileTextWithEncoding(subtitleFile.FilePath);

                return true;
            }
            catch (Exception exc)
            {
                logger.Error(nameof(Sync), exc);
                return false;
            }
        }

        private class SyncSubtitleFileItem : FileItem
        {
            /// <summary>
            /// Holds only subtitles marked ToBeSynchronized, each paired with its own progress item
            /// in the item's ProgressCollection.
            /// </summary>
            readonly Dictionary<SubtitleFile, IMoProgressItem> progressMap = new Dictionary<SubtitleFile, IMoProgressItem>();

            public SyncSubtitleFileItem(BackgroundJob job, MediaFile file) : base(job, file)
            {
                // Subtitles are stored as XML text on the video. Each entry gets a back-reference
                // to the media file, which Sync reads for the movie path.
                Subtitles = XmlSerializerHelper.DeserializeFromText<List<SubtitleFile>>(file.Video.Subtitles);
                Subtitles.ForEach(s => s.MediaFile = file);

                Progress = new ProgressCollection();
                foreach (var subtitle in Subtitles.Where(s => s.ToBeSynchronized))
                {
                    var progressItem = new ProgressItem();
                    (Progress as ProgressCollection).Add(progressItem);
                    progressMap[subtitle] = progressItem;
                }
            }

            public List<SubtitleFile> Subtitles { get; }

            public bool Run(BackgroundJobVm vm)
            {
                var cancelToken = Progress.CancellationToken;
                // Cancelling this item's progress stops the running autotagger.
                cancelToken.Register(() => { AudialsKernelBase.Features.createSubtitlesAutotagger().Stop(); });

                var result = true;
                foreach (var kvp in progressMap)
                {
                    var subtitle = kvp.Key;
                    var progress = kvp.Value;

                    var text = subtitle.Name;
                    // Example: language en and name Movie give "(en) Movie".
                    if (!string.IsNullOrEmpty(subtitle.Language))
                        text = "(" + subtitle.Language + ") " + text;
                    vm.CurrentText = text;

                    if (!Sync(subtitle, progress))
                        result = false;
                    else
                    {
                        // After each success the whole list is serialized back to the video, so
                        // the cleared flag and new path are kept even if a later subtitle fails.
                        subtitle.ToBeSynchronized = false;
                        (File as MediaFile).Video.Subtitles = XmlSerializerHelper.SerializeAsText(this.Subtitles);
                    }

                    progress.CheckStopOrPaused();
                }

                // False if any subtitle failed. The remaining subtitles are still attempted.
                return result;
            }
        }
    }
}
