// Stand-in for the host program's optional features (audio cutter, ringtone maker, CD burner): none of them is installed here.
using System.Collections;

namespace TormeraComponents.TormeraKernelBase
{
    public class Features
    {
        protected Features()
        {
        }

        /// <summary>
        /// The host's audio cutter, or null when it is not installed (always, here).
        /// </summary>
        public static IAudioCutter getAudioCutter()
        {
            return null;
        }

        /// <summary>
        /// Opens the host's ringtone maker for a file; there is none here, so nothing happens.
        /// </summary>
        public static void executeRC(string filePath)
        {
        }

        /// <summary>
        /// Hands files to the host's CD burner; there is none here, so nothing happens.
        /// </summary>
        public static void burnToCD(IEnumerable files)
        {
        }
    }

    /// <summary>
    /// The host's audio cutter, which keeps the cut streams of recordings.
    /// </summary>
    public interface IAudioCutter
    {
        void SaveACStreams();

        void LoadACStreams();

        /// <summary>
        /// Length of a file in milliseconds.
        /// </summary>
        int GetTimeLength(string fileName);
    }
}
