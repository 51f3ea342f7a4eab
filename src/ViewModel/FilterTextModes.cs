using System;

namespace MediaManager.ViewModel
{
    /// <summary>
    /// The fields the free filter text is matched against. All combines the three flags.
    /// </summary>
    [Flags]
    public enum FilterTextModes
    {
        None = 0,
        OnlyTitles = 1,
        OnlyArtists = 2,
        OnlyAlbums = 4,
        All = OnlyTitles | OnlyArtists | OnlyAlbums,
    }
}
