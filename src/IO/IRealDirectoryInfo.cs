namespace MediaManager.IO
{
    /// <summary>
    /// A device folder that is also a folder of this machine's file system.
    /// </summary>
    public interface IRealDirectoryInfo : IDirectoryInfo
    {
        string LocalPath { get; }
    }
}
