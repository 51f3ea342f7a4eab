using MediaManager.Model;

namespace MediaManager.IO
{
    /// <summary>
    /// Creates the IO object that fits the type of a device.
    /// </summary>
    public interface IDeviceIOFactory
    {
        DeviceIO CreateNew(Device device);
    }
}
