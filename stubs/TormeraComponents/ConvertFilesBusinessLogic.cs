// Stand-in for the host program's file converter; it is not part of this host, so there is no instance.
using System.Collections.Generic;
using MediaManager.Model;

namespace TormeraComponents
{
    public class ConvertFilesBusinessLogic
    {
        /// <summary>
        /// The converter; null, since the host has none here.
        /// </summary>
        public static ConvertFilesBusinessLogic Instance => null;

        /// <summary>
        /// Queues files for conversion; true when they were added.
        /// </summary>
        public bool addFilesForConvertOrReconvert(IEnumerable<MediaFile> files)
        {
            return false;
        }
    }
}
