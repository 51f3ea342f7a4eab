// Stand-in for the host program's device kinds: the streaming collection (the device holding music search results) is
// the module's search results device, whose kind is MediaManager.Model.DeviceTypes.Mtp.
using MediaManager.Model;

namespace ManagedConfig
{
    public static class DeviceType
    {
        public const DeviceTypes Tormera = DeviceTypes.Mtp;
    }
}
