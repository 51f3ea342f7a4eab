namespace MediaManager.Model
{
    /// <summary>
    /// Kinds of devices. Some are only kept to read the device lists of older versions.
    /// </summary>
    public enum DeviceTypes
    {
        Fix,
        Removable,
        Usb,
        SDCard,
        Wpd,
        Mtp,
        Plugin,
        Server,
        Container,
        Anywhere,
        SearchResults,
        Directory,
        ImmutableDirectory,
        MassStorage,
        Ftp,
        Dap,
        Mobile,
        PC,
        PocketPC,
        SymbianDevice,
        MpPlayer,
        AndroidDevice,
        WindowsPhone,
        iPods,
        iPhone,
        WMP,
        Charger,
        OfflineCd,
        OfflineDvd,
        OfflineCustom
    }
}
