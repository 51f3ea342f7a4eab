// Stand-in for the host program's description of a music search plugin and of a search link being downloaded.
namespace AudialsComponents
{
    public class SearchPluginInfo
    {
        public string Name { get; set; }
        public string PluginId { get; set; }
        public bool IsUserPlugin { get; set; }
    }

    /// <summary>
    /// A search result handed to the host's downloader: the stored result, its picture, whether it
    /// is taken as audio, and the device it goes to.
    /// </summary>
    public class DownloadingSearchLinkData
    {
        public DownloadingSearchLinkData(string resultXml, string picturePath, bool interpretAsAudio, string targetDeviceId)
        {
            ResultXml = resultXml;
            PicturePath = picturePath;
            InterpretAsAudio = interpretAsAudio;
            TargetDeviceId = targetDeviceId;
        }

        public string ResultXml { get; }
        public string PicturePath { get; }
        public bool InterpretAsAudio { get; }
        public string TargetDeviceId { get; }
    }
}
