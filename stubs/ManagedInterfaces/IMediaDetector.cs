// Stand-in for the host program's interface of a removable media detector; the host forwards its window's device messages to it.
using System;

namespace ManagedInterfaces
{
    public interface IMediaDetector
    {
        void deviceChanged(IntPtr wParam, IntPtr lParam);
        void addListener(IMediaDetectorListener listener);
        void removeListener(IMediaDetectorListener listener);
    }

    public interface IMediaDetectorListener
    {
        void onMediaInserted(string driveLetter, string volumeName);
        void onMediaRemoved(string driveLetter);
    }
}
