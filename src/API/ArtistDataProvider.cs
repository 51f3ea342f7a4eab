/*
 * Adapts artist lookups to IArtistDataProvider by forwarding each call to the shared ImageCache or
 * MoArtistDataProvider singletons.
 */
using MOP;
using System.Threading.Tasks;
using System.Windows.Media;
using System;

namespace MediaManager.API
{
    class ArtistDataProvider : IArtistDataProvider
    {
        public Task<string> GetArtistImagePathAsync(string artistName)
        {
            return ImageCache.Instance.GetArtistImagePathAsync(artistName);
        }

        public async Task<ImageSource> GetArtistImageAsync(string artistName)
        {
            // The image fetch is started on a thread-pool thread instead of the caller's context.
            return await Task.Run(async () => await ImageCache.Instance.GetArtistImageAsync(artistName));
        }

        public void RequestArtistUid(string artistName, Action<string> callback)
        {
            MoArtistDataProvider.Instance.RequestArtistUid(artistName, callback);
        }
    }
}
