using MediaManager.Model;

namespace MediaManager.BackgroundJobs
{
    /// <summary>
    /// Where copied files go: a device and, optionally, a folder on it. Without a folder the
    /// device's naming rules give each file its place.
    /// </summary>
    public class CopyTargetInfo
    {
        public CopyTargetInfo(Device device, string targetFolder = null)
        {
            Device = device;
            TargetFolder = targetFolder;
        }

        public Device Device { get; }

        public string TargetFolder { get; }
    }
}
