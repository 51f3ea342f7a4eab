namespace MediaManager
{
    /// <summary>
    /// Kind of a media file. The values are grouped so that sorting keeps each group together:
    /// music audio (10-19), music video (20-29), other audio (30-39), other video (40-49) and the
    /// rest. "Mae" stands for the movies, audiobooks and other media kinds that are not music.
    /// </summary>
    public enum MediaTypes
    {
        None = 0,
        Unknown = 1,
        Undefined = 2,

        MusicMp3Cbr = 10,
        Music = 11,
        Stream = 12,
        PlaylistAudio = 13,
        Lyrics = 14,

        MusicWmv = 20,
        MoeMusicMovies = 21,
        Playlist = 22,

        AudioBook = 30,
        AudioBookRecording = 31,
        Mae = 32,

        VideoWmv = 40,
        VideoMp4 = 41,
        MoeMaeMovies = 42,

        SyncSource = 50
    }
}
