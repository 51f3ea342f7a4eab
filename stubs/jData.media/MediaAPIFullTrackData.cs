// Stand-in for the host program's server record of one track in a device index (only the fields the module fills or reads).
namespace jData.media
{
    public class MediaAPIFullTrackData
    {
        public string trackId { get; set; }
        public string path { get; set; }
        public string artist { get; set; }
        public string title { get; set; }
        public string album { get; set; }
        public string albumArtist { get; set; }
        public string genre { get; set; }
        public string pureTitle { get; set; }
        public string suffix { get; set; }
        public string trackNr { get; set; }
        public string year { get; set; }
        public long fileSize { get; set; }
        /// <summary>Whole seconds.</summary>
        public int duration { get; set; }
        public int flags { get; set; }
        public int bitrate { get; set; }
        public long ctime { get; set; }
        /// <summary>Unix time of the last change.</summary>
        public long mtime { get; set; }
        public string hash { get; set; }
        public string tormeraId { get; set; }
        public bool reviewed { get; set; }
        public string lyrics { get; set; }
        public int mediaFileType { get; set; }
        public int recSrcType { get; set; }
        public string source { get; set; }
        public string sourceName { get; set; }
        public string sourcePage { get; set; }
        public int cutQuality { get; set; }
        public int beginMissingMs { get; set; }
        public int endMissingMs { get; set; }
        public bool longStream { get; set; }
        public string streamID { get; set; }
        public string searchLinkID { get; set; }
        public bool copyrighted { get; set; }
        public string searchXml { get; set; }
        public bool interpretAsAudio { get; set; }
        public ResolvingInformation resolvingInformation { get; set; }
    }
}
