// Stand-in for the host program's kernel: a feature validator that allows no feature (only a test's own call to Allow may),
// and a subtitle synchronizer that is not installed and so writes no output.
using System.Collections.Generic;
using ManagedInterfaces;

namespace AudialsComponents
{
    public class AudialsKernelBase
    {
        public static class FeaturesValidator
        {
            static readonly HashSet<EnumAudialsFeatures> allowed = new HashSet<EnumAudialsFeatures>();

            /// <summary>
            /// True only for a feature a test has allowed; no dialog is shown.
            /// </summary>
            public static bool isFeatureAllowed(EnumAudialsFeatures feature, bool showDialog = true)
            {
                lock (allowed)
                {
                    return allowed.Contains(feature);
                }
            }

            /// <summary>
            /// For tests only: allows one feature, or withdraws it again.
            /// </summary>
            public static void Allow(EnumAudialsFeatures feature, bool isAllowed = true)
            {
                lock (allowed)
                {
                    if (isAllowed)
                        allowed.Add(feature);
                    else
                        allowed.Remove(feature);
                }
            }
        }

        public static class Features
        {
            public static SubtitlesAutotagger createSubtitlesAutotagger()
            {
                return new SubtitlesAutotagger();
            }
        }
    }

    /// <summary>
    /// The host's subtitle synchronizer; the tool is not installed here, so no synchronized file is written.
    /// </summary>
    public class SubtitlesAutotagger
    {
        public void Synchronize(SubtitleSyncInfo info, IMoProgressItem progress)
        {
        }

        public void Stop()
        {
        }
    }

    /// <summary>
    /// What the subtitle synchronizer is given: the tool, the subtitle and movie, and where to write.
    /// </summary>
    public class SubtitleSyncInfo
    {
        public string FFMpegFolderPath { get; set; }
        public string FFSubsyncPath { get; set; }
        public string InputPath { get; set; }
        public string MoviePath { get; set; }
        public string OutputPath { get; set; }
        public string LogPath { get; set; }
    }
}
