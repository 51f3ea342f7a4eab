using System.Collections.Generic;
using System.Linq;
using MediaManager.Model;
using MOP;

namespace MediaManager.ViewModel
{
    /// <summary>
    /// View model of a media file. Its genre, artists, album and category view models are looked
    /// up when the file joins the data view model and again after each update of the file, so the
    /// collections can still find the groups a file was in before the update.
    /// </summary>
    public class MediaFileVm : FileVm
    {
        private GenreVm genre;
        private ArtistVm artist;
        private ArtistVm albumArtist;
        private ArtistVm artistToUse;
        private AlbumVm album;
        private CategoryVm category;
        private CategoryVm mainCategory;

        public MediaFileVm(MediaFile file, DataVm dataVm)
            : base(file, dataVm)
        {
        }

        /// <summary>
        /// Loads images from the web for the file views; set once by the module at start.
        /// </summary>
        public static IImageCacheProvider ImageCacheProvider { get; set; }

        /// <summary>
        /// By artist to use, album, track number and title; missing values come last.
        /// </summary>
        public static IComparer<MediaFileVm> DefaultComparer { get; } = Comparer<MediaFileVm>.Create(CompareDefault);

        public new MediaFile Entity => (MediaFile)base.Entity;

        public GenreVm Genre => genre;

        public ArtistVm Artist => artist;

        public ArtistVm AlbumArtist => albumArtist;

        /// <summary>
        /// The album artist when there is one, otherwise the artist.
        /// </summary>
        public ArtistVm ArtistToUse => artistToUse;

        public AlbumVm Album => album;

        /// <summary>
        /// The category of a file of the Movies/Audiobooks/Other tab; null for music.
        /// </summary>
        public CategoryVm Category => category;

        /// <summary>
        /// The media type the file is sorted by: the target media type when one is set.
        /// </summary>
        public MediaTypes MediaType => Entity.Target.MediaType ?? Entity.MediaType;

        public string Title => Entity.Title;

        public NormalizedString NormalizedTitle => Entity.NormalizedTitle;

        public int TrackNumber => Entity.TrackNumber;

        public bool IsSearchResult => Entity.IsSearchResult;

        /// <summary>
        /// The search plugin a search result comes from.
        /// </summary>
        public string PluginName => Entity.MusicSearch?.PluginName;

        public string SearchResultUid => DuplicatesHelper.GetSearchResultUid(Entity);

        /// <summary>
        /// A file can be played while its device is online and it is not being deleted.
        /// </summary>
        public bool IsPlayable =>
            Entity.Device?.IsOnline == true && !Entity.TemporaryStates.HasFlag(TemporaryStates.DuringFileDeletion);

        /// <summary>
        /// The group view models the file belongs to.
        /// </summary>
        internal IEnumerable<EntityGroupVm> Groups =>
            new EntityGroupVm[] { genre, artistToUse, album, category, mainCategory }.Where(g => g != null);

        /// <summary>
        /// Looks up the group view models again from the file's current values.
        /// </summary>
        internal void RefreshGroups()
        {
            var file = Entity;
            genre = DataVm.GetGenreVm(file.NormalizedGenre);
            artist = DataVm.GetArtistVm(file.NormalizedArtist);
            albumArtist = DataVm.GetArtistVm(file.NormalizedAlbumArtist);
            artistToUse = DataVm.GetArtistVm(file.NormalizedArtistToUse);
            album = DataVm.GetAlbumVm(file.NormalizedArtistToUse, file.NormalizedAlbum);
            category = DataVm.GetCategoryVm(MediaType, file.NormalizedArtistToUse);
            mainCategory = DataVm.GetMainCategoryVm(MediaType);
        }

        private static int CompareDefault(MediaFileVm x, MediaFileVm y)
        {
            var result = ComparerHelper.CompareDefaultLast(x, y, f => f?.ArtistToUse?.Entity.NormalizedName);
            if (result == 0)
                result = ComparerHelper.CompareDefaultLast(x, y, f => f?.Album?.Entity.NormalizedName);
            if (result == 0)
                result = ComparerHelper.CompareDefaultLast(x, y, f => f?.TrackNumber ?? 0);
            if (result == 0)
                result = ComparerHelper.CompareDefaultLast(x, y, f => f?.NormalizedTitle);
            if (result == 0)
                result = FileNameComparer.Compare(x, y);
            return result;
        }
    }
}
