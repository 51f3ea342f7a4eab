// Stand-in for the host program's artist data and image cache: artist pictures and data come from the host's servers,
// which are not reached here, so nothing is found.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Media;
using NewArtistBrowser;

namespace MOP
{
    /// <summary>
    /// What the module's artist view models ask for artist pictures and ids.
    /// </summary>
    public interface IArtistDataProvider
    {
        Task<string> GetArtistImagePathAsync(string artistName);

        Task<ImageSource> GetArtistImageAsync(string artistName);

        /// <summary>
        /// Looks up the id of an artist; the id is passed to callback when it is known.
        /// </summary>
        void RequestArtistUid(string artistName, Action<string> callback);
    }

    /// <summary>
    /// What the module's file view models ask for pictures by address.
    /// </summary>
    public interface IImageCacheProvider
    {
        Task<ImageSource> GetImageAsync(string url);
    }

    public class ImageCache
    {
        public static ImageCache Instance { get; } = new ImageCache();

        /// <summary>
        /// The picture at an address; null, since no picture is fetched here.
        /// </summary>
        public Task<ImageSource> GetImageAsync(string url)
        {
            return Task.FromResult<ImageSource>(null);
        }

        /// <summary>
        /// Local path of an artist's picture; null, since none is cached here.
        /// </summary>
        public Task<string> GetArtistImagePathAsync(string artistName)
        {
            return Task.FromResult<string>(null);
        }

        public Task<ImageSource> GetArtistImageAsync(string artistName)
        {
            return Task.FromResult<ImageSource>(null);
        }
    }

    public class MoArtistDataProvider
    {
        public static MoArtistDataProvider Instance { get; } = new MoArtistDataProvider();

        /// <summary>
        /// Artists similar to the given one; null, since the artist server is not reached here.
        /// </summary>
        public List<SimilarArtist> getSimilarArtistsListSynch(string artistName, ArtistBrowserZoomLevel zoomLevel)
        {
            return null;
        }

        /// <summary>
        /// Asks the artist server for an artist's id; it is not reached here, so callback is never called.
        /// </summary>
        public void RequestArtistUid(string artistName, Action<string> callback)
        {
        }
    }
}
