/*
 * Runs the video editor on a media file through open and close callbacks that Initialize must
 * register first, since the editing path returns without them. EditVideoFile rejects non-real
 * devices and WEBM or MKV files, then awaits OnEditVideoFileAsync, which stops playback, reads the
 * file's tags and stored skip intervals, opens the editor and waits for the user's choice. Unless
 * the user cancels, the edit goes to the background job queue, and a Saved handler later either
 * overwrites the original file or registers a new media file. In both cases that handler puts the
 * saved tags back on the result, can cut subtitles and intervals, and starts a rescan.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TormeraComponents;
using TormeraComponents.ItemDisplayAndPlayer;
using TormeraComponents.VideoEditor;
using TormeraItems;
using GlobalPlayer;
using MediaManager.BackgroundJobs;
using MediaManager.Model;
using MediaManager.Scanning;
using MediaManager.Tagging;
using MediaManager.Utils;
using BelsaTra.Utils;

namespace MediaManager
{
    public static class VideoEditorHelper
    {
        static Action<VideoEditorBusinessLogic> openAction;
        static Action closeAction;
        public static void Initialize(Action<VideoEditorBusinessLogic> openVideoEditorAction, Action closeVideoEditorAction)
        {
            openAction = openVideoEditorAction;
            closeAction = closeVideoEditorAction;
        }

        /// <summary>
        /// async void, so the try/catch here is the only place where errors from the editing flow
        /// are logged.
        /// </summary>
        public static async void EditVideoFile(MediaFile file)
        {
            if (!file.Device.IsReal)
            {
                TaskDialog.ShowMessage(GUIUtils.GetStringResource("VideoEditor_Error_OnlyLocalFiles"), GUIUtils.GetStringResource("ItemDisplay_TagsAndEditMenu_VideoEditor"), TaskDialogCommonButtons.Close, TaskDialogIcon.Warning);
                return;
            }

            // The extension is upper-cased with its dot removed, e.g. ".mkv" becomes "MKV", which
            // is rejected with a warning dialog.
            var extension = file.Extension.ToUpperInvariant().TrimStart(new[] {'.'});
            if (extension == "WEBM" || extension == "MKV")
            {
                TaskDialog.ShowMessage(string.Format(GUIUtils.GetStringResource("VideoEditor_Error_NotSupportedExtension"), extension), GUIUtils.GetStringResource("ItemDisplay_TagsAndEditMenu_VideoEditor"), TaskDialogCommonButtons.Close, TaskDialogIcon.Warning);
                return;
            }

            try
            {
                await OnEditVideoFileAsync(file);
            }
            catch (Exception x)
            {
                LogHelper.Error($"Cannot edit video file '{file.Path}'", x);
            }
        }

        private static async Task OnEditVideoFileAsync(MediaFile file)
        {
            if (openAction == null || closeAction == null)
            {
                LogHelper.Logger.Error("VideoEditorHelper is not Initialized");
                return;
            }
            if (!file.Device.IsReal)
            {
                // the file could have been changed - like moved etc
                LogHelper.Logger.Info("Cannot edit video file because the it is not on real device (PC, USB or LocalCollection)");
                return;
            }

            // Playback is stopped before the editor opens on the same file.
            ItemDisplayAndPlayerBusinessLogic.Instance.Stop();

            string filePath = file.Path;
            TagsCollection tags = new TagsCollection();
            ITagsAnalyzer tagsAnalyzer = MoManager.Instance.TagsAnalyzer;
            // Tags are read from the original now, so they can be written into the output file
            // later, on both the replace and the new file path.
            tagsAnalyzer.SafeReadTags(filePath, tags, false);

            // The file's stored skip intervals are deserialized from their XML text and passed to
            // the editor as its starting intervals.
            List<FragmentToSkip> initialIntervals = XmlSerializerHelper.DeserializeFromText<List<FragmentToSkip>>(file.Video.VideoIntervals, false);
            var businessLogic = new VideoEditorBusinessLogic(filePath, initialIntervals);

            openAction(businessLogic);

            VideoEditorBusinessLogic.Results result = await businessLogic.WaitForFinishAsync();

            // On cancel the method returns before closeAction runs, and no job or Saved handler is
            // set up.
            if (result == VideoEditorBusinessLogic.Results.Cancelled)
            {
                return;
            }

            businessLogic.Stop();

            // The Saved handler is attached after the edit is handed to the background jobs; it
            // captures result, filePath, tags and businessLogic.
            MoManager.Instance.BackgroundJobs.EditVideo(file, businessLogic);

            businessLogic.Saved += async (s, e) =>
            {
                try
                {
                    // Nothing is done unless the editor's output file exists.
                    if (!System.IO.File.Exists(businessLogic.OutputPath))
                    {
                        return;
                    }

                    LogHelper.Logger.Info($"Video Editor Result: {result}");

                    bool shouldCutSubtitles = businessLogic.Vm.CanCut;

                    if (result == VideoEditorBusinessLogic.Results.ReplaceSameFiles)
                    {
                        // The original path is passed to DeviceWatcher.IgnorePath before the
                        // output overwrites it.
                        DeviceWatcher.IgnorePath(filePath);
                        System.IO.File.Copy(businessLogic.OutputPath, filePath, true);
                        // The tags read before editing are written onto the copied output, and the
                        // file is rescanned and marked ToBeRescanned.
                        tagsAnalyzer.SafeSaveTags(filePath, tags);
                        RescanJob.RescanFile(file);

                        MoManager.Instance.BackgroundJobs.AddTempState(file, TemporaryStates.ToBeRescanned);

                        if (shouldCutSubtitles)
                        {
                            List<SubtitleFile> subtitles = SubtitleSearchVm.GetAllSubtitles(file);
                            subtitles.ForEach(s1=>businessLogic.CutSubtitle(s1));
                            file.Video.Subtitles = XmlSerializerHelper.SerializeAsText(subtitles);

                            var cutIntervals = businessLogic.CutVideoIntervals();
                            // When no intervals remain after cutting, VideoIntervals is set to
                            // null instead of an empty serialized list.
                            file.Video.VideoIntervals = cutIntervals.Count > 0
                                ? XmlSerializerHelper.SerializeAsText(cutIntervals.Select(i => new FragmentToSkip
                                    {title = i.Title, startTime = i.Start, endTime = i.End, isEndMomentKnown = true, isStartMomentKnown = true}).ToList())
                                : null;
                        }
                    }
                    else
                    {
                        // Saves the edit as a new file at the path chosen by
                        // FileUtils.GetFinalPath, with a new database record copied from the
                        // original and given its own collection, added time, path and cleared
                        // temporary states.
                        string newPath = FileUtils.GetFinalPath(file.Device, filePath);
                        DeviceWatcher.IgnorePath(newPath);
                        System.IO.File.Copy(businessLogic.OutputPath, newPath, true);

                        MediaFile newMediaFile = new MediaFile();
                        file.CopyTo(newMediaFile);

                        newMediaFile.Collection = file.Device.Collection;
                        newMediaFile.AddedTime = TormeraIdGenerator.NewDate();
                        newMediaFile.Path = newPath;
                        newMediaFile.TemporaryStates = TemporaryStates.None;

                        List<SubtitleFile> subtitles = SubtitleSearchVm.GetAllSubtitles(newMediaFile);
                        foreach (SubtitleFile subtitle in subtitles)
                        {
                            if (System.IO.File.Exists(subtitle.FilePath))
                            {
                                string subtitlePath = FileUtils.GetFinalPath(newMediaFile.Device, subtitle.FilePath);
                                try
                                {
                                    // Copy is called without overwrite, so if the target exists
                                    // the exception is logged and the subtitle keeps its original
                                    // path.
                                    System.IO.File.Copy(subtitle.FilePath, subtitlePath);
                                    subtitle.FilePath = subtitlePath;
                                }
                                catch(Exception x)
                                {
                                    LogHelper.Error($"Cannot copy subtitle file from '{subtitle.FilePath}' to '{subtitlePath}'", x);
                                }
                            }
                        }

                        if (shouldCutSubtitles)
                        {
                            subtitles.ForEach(s1 => businessLogic.CutSubtitle(s1));
                            newMediaFile.Video.Subtitles = XmlSerializerHelper.SerializeAsText(subtitles);

                            var cutIntervals = businessLogic.CutVideoIntervals();
                            newMediaFile.Video.VideoIntervals = cutIntervals.Count > 0
                                ? XmlSerializerHelper.SerializeAsText(cutIntervals.Select(i => new FragmentToSkip
                                    { title = i.Title, startTime = i.Start, endTime = i.End, isEndMomentKnown = true, isStartMomentKnown = true }).ToList())
                                : null;
                        }

                        // Tags are written after the subtitle work and before the rescan and the
                        // database save.
                        tagsAnalyzer.SafeSaveTags(newPath, tags);

                        RescanJob.RescanFile(newMediaFile);

                        MoManager.Instance.Data.Add(newMediaFile);
                        await MoManager.Instance.Data.SaveChangesAsync();
                    }
                }
                catch (Exception x)
                {
                    LogHelper.Error("Cannot finish editing video", x);

                    // Any failure in the handler is logged and recorded as the current error,
                    // rather than thrown out of the event.
                    TormeraInfo.Instance.CurrentError = TormeraInfo.TormeraErrorType.DrivingBackError;
                }
            };

            // Runs right after the Saved handler is attached, so the editor closes while saving
            // proceeds in the background job.
            closeAction();
        }
    }
}
