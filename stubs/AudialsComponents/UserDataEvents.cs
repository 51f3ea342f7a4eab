// Stand-in for the host program's user-data events, through which the module reports its files to the host; nothing listens here.
using System.Collections.Generic;
using MediaManager.Model;

namespace AudialsComponents
{
    public class UserDataEvents
    {
        protected UserDataEvents()
        {
        }

        /// <summary>
        /// Reports the whole library once after it was first loaded.
        /// </summary>
        public static void MoFiles(IEnumerable<FileBase> files)
        {
        }

        /// <summary>
        /// Reports one file added to the library.
        /// </summary>
        public static void NewMoFile(FileBase file)
        {
        }

        /// <summary>
        /// Reports files removed from the library and why.
        /// </summary>
        public static void DeleteMoFiles(IEnumerable<FileBase> files, string reason)
        {
        }
    }
}
