/*
 * Gives a palette size and a default color index per device.
 */
using MediaManager.Model;

namespace MediaManager.DeviceConfig
{
    public interface IColorIndexProvider
    {
        int NrOfColors { get; }
        int GetDefaultColorIndex(Device device);
    }
}
