// Stand-in for the host program's reader of an older installed version's media data; no older version exists here, so
// it has no data.
using System.Collections.Generic;
using System.Linq;
using MediaManager.Model;

namespace ManagedIO
{
    public static class OldDataImporter
    {
        /// <summary>
        /// True when the older version left data to take over.
        /// </summary>
        public static bool HasData => false;

        /// <summary>
        /// Share id of each account of the older version, by user name.
        /// </summary>
        public static Dictionary<string, string> ShareIds { get; } = new Dictionary<string, string>();

        public static IEnumerable<Collection> Collections => Enumerable.Empty<Collection>();

        public static IEnumerable<Session> Sessions => Enumerable.Empty<Session>();

        public static IEnumerable<MediaFile> MediaFiles => Enumerable.Empty<MediaFile>();

        /// <summary>
        /// True while the older version's data still has to be taken over.
        /// </summary>
        public static bool ShouldImportDataFromPreviousVersion()
        {
            return HasData;
        }

        /// <summary>
        /// Reads the older version's data; there is none here.
        /// </summary>
        public static void ImportOldDataFromPreviousVersion()
        {
        }

        /// <summary>
        /// Removes the older version's data once it was taken over.
        /// </summary>
        public static void CleanUp()
        {
        }
    }
}
