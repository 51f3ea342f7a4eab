namespace MediaManager.IO
{
    /// <summary>
    /// A device file that is also a file of this machine's file system.
    /// </summary>
    public interface IRealFileInfo : IFileInfo
    {
        string LocalPath { get; }
    }
}
