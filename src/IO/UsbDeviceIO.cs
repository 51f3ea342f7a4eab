/*
 * Provides local file access for a removable USB device whose drive letter can change. The
 * device's info is looked up from UsbMediaDetector and cached, and the cache is cleared whenever a
 * UsbMediaDetector message is received. Incoming paths are rebased onto the current drive letter
 * before being handed to the local IO layer. The wrapper factories are overridden so that every
 * wrapper reports its path without the drive root.
 */
using System.IO;
using System.Linq;
using GalaSoft.MvvmLight.Messaging;
using MediaManager.Model;
using ManagedInterfaces;

namespace MediaManager.IO
{
    internal class UsbDeviceIO : LocalDeviceIO
    {
        private RemovabeDeviceInfo deviceInfo;

        public UsbDeviceIO(Device device) : base(device)
        {
            Messenger.Default.Register<UsbMediaDetector>(this,
                                                         d =>
                                                         {
                                                             deviceInfo = null;
                                                         });
        }

        /// <summary>
        /// The cached info is rebuilt lazily after the messenger clears it, so the drive letter
        /// follows the device's current detection; it stays null while no detected device matches
        /// the Id.
        /// </summary>
        public RemovabeDeviceInfo DeviceInfo => deviceInfo ?? (deviceInfo =
            UsbMediaDetector.Instance.AllRemovableDevices.FirstOrDefault(d => d.DeviceId == Device.Id));

        public override bool IsOnline
        {
            // True only when the device is currently detected and not marked offline; an
            // undetected device counts as offline.
            get { return DeviceInfo?.IsOffline == false; }
        }

        public override IFileInfo GetFile(string path)
        {
            return base.GetFile(CheckPath(path));
        }

        public override IDirectoryInfo GetDirectory(string path)
        {
            return base.GetDirectory(CheckPath(path));
        }

        protected override FileInfoWrapper CreateFileInfoWrapper(FileInfo fileInfo, DirectoryInfoWrapper parent)
        {
            return new UsbFileInfoWrapper(this, fileInfo, parent as UsbDirectoryInfoWrapper);
        }

        protected override DirectoryInfoWrapper CreateDirectoryInfoWrapper(DirectoryInfo directoryInfo, DirectoryInfoWrapper parent)
        {
            return new UsbDirectoryInfoWrapper(this, directoryInfo, parent as UsbDirectoryInfoWrapper);
        }

        /// <summary>
        /// Rebases a path onto the device's drive. With drive letter E, an empty path gives "E:\",
        /// "Movies\a.mkv" gives "E:\Movies\a.mkv", "e:\x" is kept because the root comparison
        /// ignores case, and "D:\x" or a rooted path such as "\x" throws IOException.
        /// </summary>
        private string CheckPath(string path)
        {
            RemovabeDeviceInfo di = DeviceInfo;
            // Without detected, online device info there is no drive letter to rebase onto, so the
            // call fails with DirectoryNotFoundException.
            if (di == null || di.IsOffline)
                throw new DirectoryNotFoundException($"'{Device.Name}' is offline");

            string deviceRootDirectory = $@"{di.DriveLetter}:\";

            if (string.IsNullOrEmpty(path))
                return deviceRootDirectory;

            string fileRootDirectory = Path.GetPathRoot(path);

            if (string.Equals(fileRootDirectory, deviceRootDirectory, System.StringComparison.OrdinalIgnoreCase))
            {
                return path;
            }

            if (fileRootDirectory.Length > 0)
                throw new IOException($"'{path}' does not belong to '{Device.Name} ({deviceRootDirectory})'");

            return Path.Combine(deviceRootDirectory, path);
        }

        protected class UsbFileInfoWrapper : FileInfoWrapper
        {
            public UsbFileInfoWrapper(UsbDeviceIO deviceIO, FileInfo fileInfo, UsbDirectoryInfoWrapper parent) : base(deviceIO, fileInfo, parent) { }

            /// <summary>
            /// Removes the drive root, so "E:\Movies\a.mkv" is reported as "Movies\a.mkv"; passing
            /// that back through GetFile joins it to whatever drive letter the device has then.
            /// </summary>
            public override string Path
            {
                get
                {
                    string fullPath = base.Path;
                    if (string.IsNullOrEmpty(fullPath))
                        return fullPath;

                    string root = System.IO.Path.GetPathRoot(fullPath);
                    return fullPath.Substring(root.Length);
                }
            }
        }

        protected class UsbDirectoryInfoWrapper : DirectoryInfoWrapper
        {
            public UsbDirectoryInfoWrapper(UsbDeviceIO deviceIO, DirectoryInfo directoryInfo, UsbDirectoryInfoWrapper parent)
                : base(deviceIO, directoryInfo, parent)
            {

            }

            /// <summary>
            /// Same root removal as the file wrapper; at the drive root itself the result is an
            /// empty string.
            /// </summary>
            public override string Path
            {
                get
                {
                    string fullPath = base.Path;
                    if (string.IsNullOrEmpty(fullPath))
                        return fullPath;

                    string root = System.IO.Path.GetPathRoot(fullPath);
                    return fullPath.Substring(root.Length);
                }
            }
        }
    }
}
