// Stand-in for the host program's holder of the module's parts; it reaches them through the module's entry point,
// MoManager.Instance, which the host creates.
using ManagedInterfaces;
using MediaManager;

namespace TormeraComponents.MM
{
    public static class MMHolder
    {
        public static IPlaylistsTabBusinessLogic PlaylistsTabBusinessLogic => ((IMediaManager)MoManager.Instance).PlaylistsTabBusinessLogic;
    }
}
