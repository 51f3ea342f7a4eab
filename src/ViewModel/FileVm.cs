using System.Collections.Generic;
using MediaManager.Model;

namespace MediaManager.ViewModel
{
    /// <summary>
    /// View model of a file of a device's collection.
    /// </summary>
    public class FileVm : EntityVm
    {
        private DeviceVm device;

        public FileVm(FileBase file, DataVm dataVm)
            : base(file)
        {
            DataVm = dataVm;
        }

        /// <summary>
        /// By file name, then by path.
        /// </summary>
        public static IComparer<FileVm> FileNameComparer { get; } = Comparer<FileVm>.Create(CompareFileNames);

        public new FileBase Entity => (FileBase)base.Entity;

        protected DataVm DataVm { get; }

        /// <summary>
        /// The name of the file with its extension.
        /// </summary>
        public string FileName => System.IO.Path.GetFileName(Entity.Path ?? string.Empty);

        /// <summary>
        /// The view model of the file's device; looked up again when the file moves to another
        /// device.
        /// </summary>
        public DeviceVm Device
        {
            get
            {
                var fileDevice = Entity.Device;
                var current = device;
                if (current == null || current.Device != fileDevice)
                    device = current = DataVm?.GetDeviceVm(fileDevice);
                return current;
            }
        }

        private static int CompareFileNames(FileVm x, FileVm y)
        {
            var result = ComparerHelper.CompareDefaultLast(x, y, f => f?.FileName);
            if (result != 0)
                return result;
            return ComparerHelper.CompareDefaultLast(x, y, f => f?.Entity.Path);
        }

        public override string ToString()
        {
            return FileName;
        }
    }
}
