// Stand-in for the host program's record of a video fragment the player skips (stored as XML with the file).
namespace TormeraComponents.VideoEditor
{
    public class FragmentToSkip
    {
        public string title { get; set; }

        /// <summary>Seconds from the start of the video.</summary>
        public double startTime { get; set; }

        /// <summary>Seconds from the start of the video.</summary>
        public double endTime { get; set; }

        public bool isStartMomentKnown { get; set; }

        public bool isEndMomentKnown { get; set; }
    }
}
