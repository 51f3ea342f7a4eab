using System.Collections.Generic;

namespace MediaManager.ViewModel
{
    /// <summary>
    /// Anything that stands for a set of files: a group, a collection, a track.
    /// </summary>
    public interface IFilesProvider
    {
        /// <summary>
        /// The files this item stands for.
        /// </summary>
        IEnumerable<FileVm> Files { get; }
    }
}
