using System.Collections.Generic;
using MediaManager.Model;

namespace MediaManager.ViewModel
{
    /// <summary>
    /// Read access to the loaded library for code outside the view models.
    /// </summary>
    public interface IDataProvider
    {
        /// <summary>
        /// Every artist of the library.
        /// </summary>
        IEnumerable<ArtistVm> Artists { get; }

        /// <summary>
        /// Every media file of the library.
        /// </summary>
        IEnumerable<MediaFile> MediaFiles { get; }

        /// <summary>
        /// The genre that the artist's files carry most often, or null when none has one.
        /// </summary>
        string GetMostUsedGenre(string artist);
    }
}
