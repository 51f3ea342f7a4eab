using System;
using System.Collections.Generic;
using System.Linq;
using MediaManager.Model;

namespace MediaManager.ViewModel
{
    /// <summary>
    /// Read access to the loaded library, answered from the module's data and view models.
    /// </summary>
    public class DataProvider : IDataProvider
    {
        private readonly MoManager moManager;

        public DataProvider(MoManager moManager)
        {
            this.moManager = moManager;
        }

        public IEnumerable<ArtistVm> Artists => moManager.DataVm.AllArtists;

        public IEnumerable<MediaFile> MediaFiles => moManager.Data.MediaFiles;

        /// <summary>
        /// Counts the genres of the media files whose artist to use is the given artist (compared
        /// without case) and gives the most frequent one.
        /// </summary>
        public string GetMostUsedGenre(string artist)
        {
            if (string.IsNullOrEmpty(artist))
                return null;

            return moManager.Data.MediaFiles
                .Where(f => !string.IsNullOrEmpty(f.Genre) && string.Equals(f.ArtistToUse, artist, StringComparison.CurrentCultureIgnoreCase))
                .GroupBy(f => f.Genre, StringComparer.CurrentCultureIgnoreCase)
                .OrderByDescending(g => g.Count())
                .Select(g => g.Key)
                .FirstOrDefault();
        }
    }
}
