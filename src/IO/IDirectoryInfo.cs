using System.Collections.Generic;
using System.IO;

namespace MediaManager.IO
{
    /// <summary>
    /// One folder on a device, whatever storage holds it.
    /// </summary>
    public interface IDirectoryInfo
    {
        DeviceIO DeviceIO { get; }
        string Path { get; }

        /// <summary>
        /// Null for the root of the storage.
        /// </summary>
        IDirectoryInfo Parent { get; }
        bool Exists { get; }

        IEnumerable<IDirectoryInfo> EnumerateDirectories(string searchPattern = "*", SearchOption searchOption = SearchOption.TopDirectoryOnly);
        IEnumerable<IFileInfo> EnumerateFiles(string searchPattern = "*", SearchOption searchOption = SearchOption.TopDirectoryOnly);
        void Create();
        IDirectoryInfo CreateSubDirectory(string name);
        void Delete();
    }
}
