/*
 * Names the kinds of new device, starting with a no-device value.
 */
namespace MediaManager.DeviceConfig
{
    public enum NewDeviceType
    {
        NoDevice,
        Usb,
        Plugin,
        LocalCollection,
        Android,
        iOS,
        Folder,
        File,
        Google,
        Dropbox,
    }
}
