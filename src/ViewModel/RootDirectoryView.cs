using System.Collections.Generic;
using System.Linq;
using MediaManager.SpecializedCollections;

namespace MediaManager.ViewModel
{
    /// <summary>
    /// Top of the file browser tree: one child view per root folder of the given devices.
    /// </summary>
    public class RootDirectoryView : DirectoryView
    {
        public RootDirectoryView(IOutputCollection<FileVm> parent, DeviceVm[] devices)
            : base(parent, string.Empty, null, false)
        {
            Name = string.Empty;
            foreach (var device in devices ?? new DeviceVm[0])
            {
                foreach (var rootDirectory in device.Device.AllRootDirectories.ToList())
                {
                    new DirectoryView(this, rootDirectory.FullPath, device) { Name = rootDirectory.FullPath };
                }
            }

            // The root folders got their full path as name after they joined, so they are sorted
            // again; they are listed at once, so one can be selected before any file arrives.
            children.Sort();
            children.UpdateObservableList();
        }

        /// <summary>
        /// The root folders are fixed by the devices.
        /// </summary>
        protected override void CreateSubDirectories(IEnumerable<FileVm> files)
        {
        }

        public override bool Pass(FileVm file)
        {
            return file != null && IsBelow(file);
        }
    }
}
