// Stand-in for the host program's device kinds: the streaming collection (the device holding music search results) is
// the module's own MediaManager.Model.DeviceTypes.SearchResults.
using MediaManager.Model;

namespace ManagedConfig
{
    public static class DeviceType
    {
        public const DeviceTypes Tormera = DeviceTypes.SearchResults;
    }
}
