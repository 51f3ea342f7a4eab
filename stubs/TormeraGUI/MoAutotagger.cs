// Stand-in for the host program's music tagger; it is not part of this host, so nothing is tagged.
using System.Collections.Generic;
using System.Windows;
using MediaManager.ViewModel;

namespace TormeraGUI
{
    public static class MoAutotagger
    {
        public static void executeAutotagging(List<MediaFileVm> files, Window owner, MoEditableData propertiesWindowData)
        {
        }
    }
}
