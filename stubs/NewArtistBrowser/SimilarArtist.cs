// Stand-in for the host artist browser's similar-artist results and zoom levels.
namespace NewArtistBrowser
{
    public enum ArtistBrowserZoomLevel
    {
        Artist
    }

    public class SimilarArtist
    {
        public SimilarArtistData Data { get; set; }

        /// <summary>
        /// How similar the artist is, from 0 to 1.
        /// </summary>
        public double NormalizedSimilarity { get; set; }
    }

    public class SimilarArtistData
    {
        public string ArtistName { get; set; }
    }
}
