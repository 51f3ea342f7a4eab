// Stand-in for the host artist browser's overview control: which kinds of content an overview shows.
using System;

namespace NewArtistBrowser.Controls
{
    [Flags]
    public enum ContentTypes
    {
        TopHits = 1,
        Playlists = 2,
        Albums = 4,
        TopArtists = 8,
        SimilarArtists = 16,
        All = TopHits | Playlists | Albums | TopArtists | SimilarArtists
    }
}
