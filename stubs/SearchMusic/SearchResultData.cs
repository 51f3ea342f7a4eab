// Stand-in for the host music search's results: one found track, the plugin that found it and where it can be fetched from.
using AudialsComponents;
using jData.media;

namespace SearchMusic
{
    /// <summary>
    /// A track as a search plugin lists it.
    /// </summary>
    public class TrackSearchResult
    {
        public string artist;
        public string title;
        public int duration;
        public string source;
        public ResolvingInformation resolvingInformation;
    }

    /// <summary>
    /// The album data the search knows for a track.
    /// </summary>
    public class SearchTrackData
    {
        public SearchTrackData(Track track, string pictureUrl, bool isAlbum, bool isVideo, bool isWished)
        {
            Track = track;
            PictureUrl = pictureUrl;
            IsVideo = isVideo;
        }

        public Track Track { get; }
        public string PictureUrl { get; }
        public bool IsVideo { get; }
    }

    public class SearchResultData
    {
        public SearchResultData(TrackSearchResult listItemData, SearchTrackData trackData, SearchPluginInfo plugin,
            bool isMusicCollectionSearchResult = false, bool isVideo = false)
        {
            ListItemData = listItemData;
            TrackData = trackData;
            Plugin = plugin;
            IsMusicCollectionSearchResult = isMusicCollectionSearchResult;
            IsVideo = isVideo || (trackData?.IsVideo ?? false);

            var track = trackData?.Track;
            Artist = listItemData?.artist ?? track?.artist;
            Title = listItemData?.title ?? track?.title;
            DurationInSeconds = listItemData?.duration ?? 0;
            Album = track?.album;
            Year = track?.year ?? 0;
            TrackNumber = track?.trackNr;
            PrimaryPicturePath = trackData?.PictureUrl;
        }

        /// <summary>
        /// The result as the plugin listed it.
        /// </summary>
        public object ListItemData { get; }
        public SearchTrackData TrackData { get; }
        public SearchPluginInfo Plugin { get; }

        /// <summary>
        /// True for a file found in one of the user's own collections; Path then leads to it.
        /// </summary>
        public bool IsMusicCollectionSearchResult { get; }
        public string Path { get; set; }

        public string Artist { get; set; }
        public string Title { get; set; }
        public string Album { get; set; }
        public string Genre { get; set; }
        public int Year { get; set; }
        public string TrackNumber { get; set; }
        public int DurationInSeconds { get; set; }
        public int Bitrate { get; set; }
        public bool IsVideo { get; set; }
        public string PrimaryPicturePath { get; set; }

        /// <summary>
        /// The device the result is meant for.
        /// </summary>
        public string DeviceId { get; set; }

        /// <summary>
        /// Splits the title into the pure title and what follows it (e.g. "(Live)"), when the
        /// album data knows the pure title; otherwise the whole title and no suffix.
        /// </summary>
        public void ComputeTitleParts(out string title, out string titleSuffix)
        {
            title = Title;
            titleSuffix = null;

            var pureTitle = TrackData?.Track?.title;
            if (string.IsNullOrEmpty(pureTitle) || Title == null || !Title.StartsWith(pureTitle) || Title.Length == pureTitle.Length)
                return;

            title = pureTitle;
            titleSuffix = Title.Substring(pureTitle.Length).Trim();
        }
    }
}
