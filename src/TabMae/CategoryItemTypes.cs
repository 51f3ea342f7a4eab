/*
 * Categories for browsing media; the subtypes are numbered from 31, so Movies is 31 and
 * OtherAudios is 38.
 */
namespace MediaManager.TabMae
{
    public enum CategoryItemTypes
    {
        None,
        All,
        Video,
        Audio,

        // Video
        Movies = 31,
        TVSeries,
        VideoPodcasts,
        OtherVideos,
        RecordedStreams,

        // Audio
        AudioPodcasts,
        AudioBooks,
        OtherAudios,
    }
}
