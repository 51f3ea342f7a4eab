// Stand-in for the host program's interface through which its tools report into and check a progress item of the module.
using System.Threading;

namespace ManagedInterfaces
{
    public interface IMoProgressItem
    {
        CancellationToken CancellationToken { get; }

        void CheckStopOrPaused();
    }
}
