// Stand-in for the host program's interface of a file transfer between a device and a local copy; the module's synchronizers implement it.
using System;
using System.Threading.Tasks;

namespace ManagedInterfaces
{
    public interface IMoFileSynchronizer
    {
        event EventHandler Finished;
        event EventHandler ProgressChanged;

        double Progress { get; }
        long SynchronizedBytes { get; }
        long TotalSize { get; }
        string LocalPath { get; }
        bool IsRunning { get; }

        Task SynchronizeAsync();
        void SynchronizeNow();
        void Start();
        void Stop();
    }
}
