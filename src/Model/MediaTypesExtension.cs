using MediaManager.Tagging;

namespace MediaManager.Model
{
    public static class MediaTypesExtension
    {
        /// <summary>
        /// Music audio and music video.
        /// </summary>
        public static bool IsMusic(this MediaTypes mediaType)
        {
            return mediaType >= MediaTypes.MusicMp3Cbr && mediaType < MediaTypes.AudioBook;
        }

        /// <summary>
        /// Movies, series, audiobooks and the other media that are not music.
        /// </summary>
        public static bool IsMae(this MediaTypes mediaType)
        {
            return mediaType >= MediaTypes.AudioBook && mediaType < MediaTypes.SyncSource;
        }

        public static bool IsAudio(this MediaTypes mediaType)
        {
            return mediaType >= MediaTypes.MusicMp3Cbr && mediaType < MediaTypes.MusicWmv
                || mediaType >= MediaTypes.AudioBook && mediaType < MediaTypes.VideoWmv;
        }

        public static bool IsVideo(this MediaTypes mediaType)
        {
            return mediaType >= MediaTypes.MusicWmv && mediaType < MediaTypes.AudioBook
                || mediaType >= MediaTypes.VideoWmv && mediaType < MediaTypes.SyncSource;
        }

        /// <summary>
        /// The freeware edition handles music and plain movies, but not audiobooks, stream
        /// recordings, lyrics or sync sources.
        /// </summary>
        public static bool IsAllowedInAudialsFreeware(this MediaTypes mediaType)
        {
            switch (mediaType)
            {
                case MediaTypes.MusicMp3Cbr:
                case MediaTypes.Music:
                case MediaTypes.PlaylistAudio:
                case MediaTypes.MusicWmv:
                case MediaTypes.MoeMusicMovies:
                case MediaTypes.Playlist:
                case MediaTypes.VideoWmv:
                case MediaTypes.VideoMp4:
                case MediaTypes.MoeMaeMovies:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Same rule as <see cref="IsAllowedInAudialsFreeware"/>.
        /// </summary>
        public static bool IsAllowedInTormeraFreeware(this MediaTypes mediaType)
        {
            return mediaType.IsAllowedInAudialsFreeware();
        }

        /// <summary>
        /// Replaces the audio and video capability flags with the ones the media type implies and
        /// keeps all other flags. For example Hidden | AudioCapable with VideoWmv gives
        /// Hidden | VideoCapable.
        /// </summary>
        public static FlagTypes GetFlags(this MediaTypes mediaType, FlagTypes flags)
        {
            flags &= ~(FlagTypes.AudioCapable | FlagTypes.VideoCapable);

            if (mediaType.IsVideo())
            {
                flags |= FlagTypes.VideoCapable;
            }
            else if (mediaType.IsAudio())
            {
                flags |= FlagTypes.AudioCapable;
            }

            return flags;
        }

        /// <summary>
        /// Media type of a scanned file from the kinds of streams its tags report and the kind of
        /// root directory it was found in (see MediaTypesExtension2).
        /// </summary>
        public static MediaTypes ComputeMediaType(this TagsCollection.MediaTypes tagsMediaType, RootDirectory.Types directoryType)
        {
            return MediaTypesExtension2.ComputeMediaType(tagsMediaType, directoryType);
        }
    }
}
