/*
 * Implements IImageCacheProvider by awaiting the shared ImageCache for the image at the given URL.
 */
using MOP;
using System.Threading.Tasks;
using System.Windows.Media;

namespace MediaManager.API
{
    class ImageCacheProvider : IImageCacheProvider
    {
        public async Task<ImageSource> GetImageAsync(string url)
        {
            return await ImageCache.Instance.GetImageAsync(url);
        }
    }
}
