// Stand-in for the host's video editor logic: no editor can be shown here, so every editing session ends as cancelled, without output.
using System;
using System.Collections.Generic;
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

        private readonly List<FragmentToSkip> intervals;

        public VideoEditorBusinessLogic(string filePath, List<FragmentToSkip> initialIntervals)
        {
            intervals = initialIntervals ?? new List<FragmentToSkip>();
        }

        /// <summary>
        /// Raised when the editor has written its output; never, since nothing is edited here.
        /// </summary>
        public event EventHandler Saved;

        /// <summary>
        /// The file the editor wrote; null, since nothing is edited here.
        /// </summary>
        public string OutputPath { get; }

        public EditorVm Vm { get; } = new EditorVm();

        /// <summary>
        /// Waits until the user closes the editor; without an editor that is at once, cancelled.
        /// </summary>
        public Task<Results> WaitForFinishAsync()
        {
            return Task.FromResult(Results.Cancelled);
        }

        public void Stop()
        {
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
