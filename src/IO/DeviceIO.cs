using MediaManager.Model;

namespace MediaManager.IO
{
    /// <summary>
    /// File access to the storage of one device. Paths are the device's own paths as they are kept
    /// in the data store; the subclasses map them onto their storage.
    /// </summary>
    public abstract class DeviceIO
    {
        /// <summary>
        /// Creates the IO object of a device; set once when the module starts.
        /// </summary>
        public static IDeviceIOFactory Factory { get; set; }

        protected DeviceIO(Device device)
        {
            Device = device;
        }

        public Device Device { get; }

        /// <summary>
        /// True when the storage of the device can be reached now.
        /// </summary>
        public abstract bool IsOnline { get; }

        public abstract IFileInfo GetFile(string path);

        public abstract IDirectoryInfo GetDirectory(string path);
    }
}
