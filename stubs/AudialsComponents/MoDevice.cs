// Stand-in for the host program's device kinds. The module has no kind for the host's experimental "labs" devices, so
// Labs is a value no device of the module has.
using MediaManager.Model;

namespace AudialsComponents
{
    public static class MoDevice
    {
        public static class DeviceType
        {
            public const DeviceTypes Labs = (DeviceTypes)(-1);
        }
    }
}
