// Stand-in for the host program's dialogs the module opens (normalizer, iTunes export, movie tagger); none of them is
// part of this host, so nothing is shown.
using System.Collections.Generic;
using System.Windows;
using MOP;

namespace TormeraGUI
{
    public static class TormeraGUICallbacks
    {
        public static void Action_ShowNormalizeDialog(IEnumerable<string> filePaths)
        {
        }

        public static void Action_ExportToItunes(IEnumerable<string> filePaths)
        {
        }

        /// <summary>
        /// Opens the host's movie tagger; there is none here, so no tagger is returned.
        /// </summary>
        public static MovieTagsViewModel Action_AutotagMovie(MovieAutotaggingParams parameters, Window owner)
        {
            return null;
        }
    }

    /// <summary>
    /// The host's movie tagger dialog.
    /// </summary>
    public class MovieTagsViewModel
    {
    }
}
