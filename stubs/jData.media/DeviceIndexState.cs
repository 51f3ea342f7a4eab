// Stand-in for the host program's index states of a device on the server.
namespace jData.media
{
    public enum DeviceIndexState
    {
        UpToDate,
        Outdated,
        /// <summary>Only changed tracks are to be uploaded.</summary>
        uploadOnlyUpdated
    }
}
