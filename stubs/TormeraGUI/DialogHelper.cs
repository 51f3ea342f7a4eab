// Stand-in for the host program's dialogs: nothing is shown and each dialog answers Cancel.
using System.Collections.Generic;
using MediaManager.Model;

namespace TormeraGUI
{
    public static class DialogHelper
    {
        /// <summary>
        /// Asks how files are reorganized; answers Cancel with no rule.
        /// </summary>
        public static ReorganizeCollectionMessage.DialogResult ShowCommandMenuReorganizeDialog(IEnumerable<MediaFile> files, out string selectedRuleName)
        {
            selectedRuleName = null;
            return ReorganizeCollectionMessage.DialogResult.Cancel;
        }
    }
}
