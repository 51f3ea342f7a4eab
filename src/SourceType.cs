namespace MediaManager
{
    /// <summary>
    /// Where a media file came from: a recording, a download, an import or a search. The numbers
    /// are the ones exchanged with the collection service.
    /// </summary>
    public enum SourceType
    {
        Unknown = 0,
        Playlist = 1,
        WmaFile = 2,
        WavFile = 3,
        Mp3File = 4,
        VideoDownload = 5,
        VideoSearch = 6,
        ExtractVideo = 7,
        CdRipper = 8,
        Autoripper = 9,
        CustomRipper = 10,
        ShoutCastRipper = 11,
        StreamCaptureAgent = 12,
        FileImport = 13,
        MoviesImport = 14,
        MusicSearch = 15,
        Add_GeneratedFromImage = 16,
        Wishlist = 17,
        Radio = 18,
        Stream = 19,
        Webradio = 20,
        SubjectCdRip = 21,
        SubjectDownload = 22,
        smEAZELString = 23,
        smFOLiAGEString = 24,
        TEST = 25
    }
}
