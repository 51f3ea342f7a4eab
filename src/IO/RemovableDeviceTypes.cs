namespace MediaManager.IO
{
    /// <summary>
    /// Enum storing the types of a MediaDrive
    /// </summary>
    public enum RemovableDeviceTypes
    {
        /// <summary>
        /// None marks a drive that is neither USB nor WPD.
        /// </summary>
        None,
        //
        // Summary:
        //     The device is a usb drive.
        Usb,
        //
        // Summary:
        //     The device is a WPD device.
        Wpd
    }
}
