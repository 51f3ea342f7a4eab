using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using MediaManager.Model;
using BelsaTra.Utils;

namespace MediaManager.BackgroundJobs
{
    /// <summary>
    /// Waits for the video editor to save the edited video of a file; the editor's own handler
    /// then puts the result in place.
    /// </summary>
    public class EditVideoJob : BackgroundJob
    {
        private class Edit
        {
            public VideoEditorBusinessLogic BusinessLogic;
            public readonly ManualResetEventSlim Saved = new ManualResetEventSlim();
        }

        private static readonly ConcurrentDictionary<FileBase, Edit> edits = new ConcurrentDictionary<FileBase, Edit>();

        public EditVideoJob(Device device) : base(device)
        {
        }

        public override TemporaryStates TemporaryState => TemporaryStates.ToBeEdited;

        public override string Description => string.Format(GUIUtils.GetStringResource("BackgroundJobs_JobDescription_EditVideo"), GetDeviceOrPluginName(Device));

        /// <summary>
        /// Registers the editor that saves the file's edited video; its Saved event is followed
        /// from now on, so a save that ends before the job runs is not missed.
        /// </summary>
        public static void AddFile(MediaFile file, VideoEditorBusinessLogic businessLogic)
        {
            var edit = new Edit { BusinessLogic = businessLogic };
            businessLogic.Saved += (s, e) => edit.Saved.Set();
            edits[file] = edit;
        }

        protected override bool CanHandle(FileBase file)
        {
            return edits.ContainsKey(file);
        }

        protected override bool OnHandleOneFile(FileItem fileItem)
        {
            if (!edits.TryGetValue(fileItem.File, out var edit))
            {
                return false;
            }

            // Waits for the save; a stop request on the progress ends the wait by throwing.
            edit.Saved.Wait(fileItem.Progress.CancellationToken);
            edits.TryRemove(fileItem.File, out _);

            var outputPath = edit.BusinessLogic.OutputPath;
            return !string.IsNullOrEmpty(outputPath) && File.Exists(outputPath);
        }

        protected override void OnDropFile(FileItem fileItem)
        {
            edits.TryRemove(fileItem.File, out _);
            base.OnDropFile(fileItem);
        }
    }
}
