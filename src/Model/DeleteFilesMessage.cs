using System.Collections.Generic;
using System.Linq;
using MediaManager.ViewModel;

namespace MediaManager.Model
{
    /// <summary>
    /// Sent before files are deleted; listeners may change <see cref="Files"/>, and the delete
    /// uses the files as they leave them.
    /// </summary>
    public class DeleteFilesMessage
    {
        public DeleteFilesMessage(IEnumerable<FileVm> files)
        {
            Files = files?.ToList() ?? new List<FileVm>();
        }

        public IEnumerable<FileVm> Files { get; set; }
    }
}
