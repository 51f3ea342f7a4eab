/*
 * Maps a tag-derived media kind and the kind of root directory holding a file onto one MediaTypes
 * value, with a video flag taking precedence over an audio flag.
 */
using MediaManager.Tagging;
using BelsaTra.Utils;

namespace MediaManager.Model
{
    internal class MediaTypesExtension2
    {
        /// <summary>
        /// Video is tested before audio, so tags carrying both flags give the video result. Music
        /// maps video to MusicWmv, while Movies and TvSeries map it to VideoWmv. Audio always maps
        /// to MusicMp3Cbr. Any other directory type, or tags with neither flag, fall through to
        /// Unknown.
        /// </summary>
        public static MediaTypes ComputeMediaType(TagsCollection.MediaTypes tagsMediaType, RootDirectory.Types directoryType)
        {
            switch (directoryType)
            {
                case RootDirectory.Types.Music:
                    if (tagsMediaType.HasFlag(TagsCollection.MediaTypes.Video)) return MediaTypes.MusicWmv;
                    if (tagsMediaType.HasFlag(TagsCollection.MediaTypes.Audio)) return MediaTypes.MusicMp3Cbr;
                    break;
                case RootDirectory.Types.Movies:
                    if (tagsMediaType.HasFlag(TagsCollection.MediaTypes.Video)) return MediaTypes.VideoWmv;
                    if (tagsMediaType.HasFlag(TagsCollection.MediaTypes.Audio)) return MediaTypes.MusicMp3Cbr;
                    break;
                case RootDirectory.Types.TvSeries:
                    if (tagsMediaType.HasFlag(TagsCollection.MediaTypes.Video)) return MediaTypes.VideoWmv;
                    if (tagsMediaType.HasFlag(TagsCollection.MediaTypes.Audio)) return MediaTypes.MusicMp3Cbr;
                    break;
            }
            return MediaTypes.Unknown;
        }
    }
}
