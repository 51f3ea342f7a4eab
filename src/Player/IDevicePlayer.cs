/*
 * Plays a media file on a device and returns a bool.
 */
using System.Windows;
using MediaManager.Model;

namespace MediaManager.Player
{
    interface IDevicePlayer
    {
        bool Play(MediaFile file);
    }
}
