// Stand-in for the host program's audio cutter; it is not installed here, so nothing is cut.
using MediaManager.Model;

namespace TormeraComponents.Utils
{
    public static class AudioCutterHelper
    {
        public static void CutFile(MediaFile file)
        {
        }
    }
}
