using AudialsComponents;

namespace MediaManager.Model
{
    /// <summary>
    /// Movie and series details of a video file.
    /// </summary>
    public class VideoInfo : MediaFileInfo
    {
        public bool IsTaggingRequired { get; set; }

        /// <summary>
        /// Title of the browser page the video was recorded from.
        /// </summary>
        public string BrowserTitle { get; set; }

        public EMovieNameQualityType MovieNameQuality { get; set; }

        public string ShowName { get; set; }

        public int TvSeasonNumber { get; set; }

        public int TvEpisodeNumber { get; set; }

        public string TvNetworkName { get; set; }

        public string Directors { get; set; }

        public string Producers { get; set; }

        public string Actors { get; set; }

        public string Writers { get; set; }

        public string ProductionCompany { get; set; }

        public string Countries { get; set; }

        /// <summary>
        /// The subtitle files of the video, a list of <see cref="SubtitleFile"/> serialized as XML.
        /// </summary>
        public string Subtitles { get; set; }

        /// <summary>
        /// The fragments to skip when playing, serialized as XML; null when there are none.
        /// </summary>
        public string VideoIntervals { get; set; }
    }
}
