/*
 * Scores a media file from its cut quality, its missing start and end times, its size and its
 * duration. Only CustomRipper and ShoutCastRipper files use their stored autorip cut data; all
 * others are scored as Undefined.
 */
using System;
using AudialsItems;
using MediaManager.Model;

namespace MediaManager.Utils
{
    internal static class QualityScoreHelper
    {
        public static int ComputeQualityScore(MediaFile mediaFile)
        {
            var cutQuality = ECutQuality.Undefined;
            var uiBeginMissingMillisec = 0;
            var uiEndMissingMillisec = 0;
            switch (mediaFile.SourceType)
            {
                case SourceType.CustomRipper:
                case SourceType.ShoutCastRipper:
                    var autorip = mediaFile.Autorip;
                    cutQuality = autorip.CutQuality;
                    uiBeginMissingMillisec = autorip.UiBeginMissingMillisec;
                    uiEndMissingMillisec = autorip.UiEndMissingMillisec;
                    break;
            }

            // Undefined and Moderate assume 1 s missing at the start and 3 s at the end.
            // Professional keeps the stored values. Poor assumes 20 s and 30 s. Any other value
            // returns -1.
            switch (cutQuality)
            {
                case ECutQuality.Undefined:
                case ECutQuality.Moderate:
                    uiBeginMissingMillisec = 1000;
                    uiEndMissingMillisec = 3000;
                    break;
                case ECutQuality.Professional:
                    break;
                case ECutQuality.Poor:
                    uiBeginMissingMillisec = 20000;
                    uiEndMissingMillisec = 30000;
                    break;
                default:
                    return -1;
            }

            var durationPenalty = 2 * uiBeginMissingMillisec + uiEndMissingMillisec;
            var maxDuration = 100000.0 - durationPenalty;
            // Video sizes count at one tenth.
            var sizeInMb = mediaFile.Size*(mediaFile.IsVideo ? 0.1 : 1.0);
            var duration = mediaFile.Duration.TotalMilliseconds;
            // Durations under 2 minutes are cut by (240000 − d)/3, so 60000 ms drops to 0.
            // Durations over 5 minutes are reduced to d·(300000/d)^1.5, so 1200000 ms becomes
            // 150000.
            if (duration < 120000.0)
                duration -= (240000.0 - duration)/3.0;
            if (duration > 300000.0)
                duration -= (1 - Math.Pow(1.0/(duration/300000.0), 1.5))*duration;

            // With the Moderate defaults the penalty is 5000, so the first term adds 0.04·95000 =
            // 3800.
            return (int)(0.04*maxDuration + 0.0002*sizeInMb + 0.01*duration);
        }
    }
}
