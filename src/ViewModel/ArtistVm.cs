using System;
using System.Collections.Generic;
using MediaManager.Model;
using MOP;

namespace MediaManager.ViewModel
{
    /// <summary>
    /// View model of an artist. The artist image is looked up once, on first request, through the
    /// shared artist data provider.
    /// </summary>
    public class ArtistVm : EntityGroupVm
    {
        private readonly List<Action<string>> imageLoadedCallbacks = new List<Action<string>>();
        private bool isImageLoadStarted;
        private bool isImageLoaded;
        private string imagePath;

        public ArtistVm(Artist artist)
            : base(artist)
        {
        }

        /// <summary>
        /// Gives artist images and uids; set once by the module at start.
        /// </summary>
        public static IArtistDataProvider ArtistDataProvider { get; set; }

        /// <summary>
        /// By normalized name; artists without a name come last.
        /// </summary>
        public static IComparer<ArtistVm> DefaultComparer { get; } =
            Comparer<ArtistVm>.Create((x, y) => ComparerHelper.CompareDefaultLast(x, y, a => a?.Entity.NormalizedName));

        public new Artist Entity => (Artist)base.Entity;

        public string Name => Entity.Name;

        public string Uid => Entity.Uid;

        /// <summary>
        /// Local path of the artist image; null until it has been loaded, or when there is none.
        /// </summary>
        public string ImagePath => imagePath;

        /// <summary>
        /// Calls back with the image path once the image is known: at once when it was already
        /// loaded, otherwise after the lookup (started here if needed) finishes. The path may be
        /// null when the artist has no image.
        /// </summary>
        public void AfterImageLoaded(Action<string> callback)
        {
            if (callback == null)
                return;

            bool callNow;
            bool startLoad = false;
            lock (imageLoadedCallbacks)
            {
                callNow = isImageLoaded;
                if (!callNow)
                {
                    imageLoadedCallbacks.Add(callback);
                    startLoad = !isImageLoadStarted;
                    isImageLoadStarted = true;
                }
            }

            if (callNow)
                callback(imagePath);
            else if (startLoad)
                LoadImageAsync();
        }

        private async void LoadImageAsync()
        {
            string path = null;
            try
            {
                if (ArtistDataProvider != null && !string.IsNullOrEmpty(Name))
                    path = await ArtistDataProvider.GetArtistImagePathAsync(Name);
            }
            catch (Exception e)
            {
                MoManager.Logger.Error($"Cannot load the image of artist {Name}", e);
            }

            Action<string>[] callbacks;
            lock (imageLoadedCallbacks)
            {
                imagePath = path;
                isImageLoaded = true;
                callbacks = imageLoadedCallbacks.ToArray();
                imageLoadedCallbacks.Clear();
            }

            Notify(nameof(ImagePath));
            foreach (var callback in callbacks)
                callback(path);
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
