// Stand-in for the host program's item source kinds: they are the module's own MediaManager.SourceType values, named here
// the way the host names them.
namespace AudialsItems
{
    public static class SourceType
    {
        public const MediaManager.SourceType Playlist = MediaManager.SourceType.Playlist;
        public const MediaManager.SourceType WmaFile = MediaManager.SourceType.WmaFile;
        public const MediaManager.SourceType WavFile = MediaManager.SourceType.WavFile;
        public const MediaManager.SourceType Mp3File = MediaManager.SourceType.Mp3File;
        public const MediaManager.SourceType VideoDownload = MediaManager.SourceType.VideoDownload;
        public const MediaManager.SourceType VideoSearch = MediaManager.SourceType.VideoSearch;
        public const MediaManager.SourceType ExtractVideo = MediaManager.SourceType.ExtractVideo;
        public const MediaManager.SourceType CdRipper = MediaManager.SourceType.CdRipper;
        public const MediaManager.SourceType Autoripper = MediaManager.SourceType.Autoripper;
        public const MediaManager.SourceType CustomRipper = MediaManager.SourceType.CustomRipper;
        public const MediaManager.SourceType ShoutCastRipper = MediaManager.SourceType.ShoutCastRipper;
        public const MediaManager.SourceType StreamCaptureAgent = MediaManager.SourceType.StreamCaptureAgent;
        public const MediaManager.SourceType FileImport = MediaManager.SourceType.FileImport;
        public const MediaManager.SourceType MoviesImport = MediaManager.SourceType.MoviesImport;
        public const MediaManager.SourceType MusicSearch = MediaManager.SourceType.MusicSearch;
        public const MediaManager.SourceType Add_GeneratedFromImage = MediaManager.SourceType.Add_GeneratedFromImage;
    }
}
