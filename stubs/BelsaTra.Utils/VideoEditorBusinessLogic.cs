// Stand-in for the host's video editor logic: no editor can be shown here, so every editing session ends as a save that
// replaces the file with its video unchanged: nothing is cut, and the output is a copy of the input.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using MediaManager.Model;
using TormeraComponents.VideoEditor;

namespace BelsaTra.Utils
{
    public class VideoEditorBusinessLogic
    {
        public enum Results
        {
            Cancelled,
            ReplaceSameFiles,
        }

        /// <summary>
        /// A stretch of the video that the player skips.
        /// </summary>
        public class Interval
        {
            public string Title { get; set; }
            public double Start { get; set; }
            public double End { get; set; }
        }

        /// <summary>
        /// The editor window's state.
        /// </summary>
        public class EditorVm
        {
            /// <summary>
            /// Whether the user cut something; never here.
            /// </summary>
            public bool CanCut { get; set; }
        }

        private readonly string filePath;
        private readonly List<FragmentToSkip> intervals;
        private EventHandler saved;

        public VideoEditorBusinessLogic(string filePath, List<FragmentToSkip> initialIntervals)
        {
            this.filePath = filePath;
            intervals = initialIntervals ?? new List<FragmentToSkip>();
        }

        /// <summary>
        /// Raised when the editor has written its output. A handler added after the save is
        /// called at once, as the callers follow the save only after stopping the editor.
        /// </summary>
        public event EventHandler Saved
        {
            add
            {
                saved += value;
                if (OutputPath != null)
                {
                    value(this, EventArgs.Empty);
                }
            }
            remove { saved -= value; }
        }

        /// <summary>
        /// The file the editor wrote; null until it has saved.
        /// </summary>
        public string OutputPath { get; private set; }

        public EditorVm Vm { get; } = new EditorVm();

        /// <summary>
        /// Waits until the user closes the editor; without an editor that is at once, with the
        /// choice to replace the file.
        /// </summary>
        public Task<Results> WaitForFinishAsync()
        {
            return Task.FromResult(Results.ReplaceSameFiles);
        }

        /// <summary>
        /// Stops the editor, which then saves: the output is a copy of the video in the temp
        /// folder.
        /// </summary>
        public void Stop()
        {
            var outputPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + Path.GetExtension(filePath));
            File.Copy(filePath, outputPath);
            OutputPath = outputPath;
            saved?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Shifts the subtitle's timings by the cuts made; nothing was cut, so it stays as it is.
        /// </summary>
        public void CutSubtitle(SubtitleFile subtitle)
        {
        }

        /// <summary>
        /// The skip intervals after cutting; nothing was cut, so they are the initial ones.
        /// </summary>
        public List<Interval> CutVideoIntervals()
        {
            return intervals.Select(i => new Interval { Title = i.title, Start = i.startTime, End = i.endTime }).ToList();
        }
    }
}
