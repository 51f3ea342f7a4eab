/*
 * Holds the music tab's comparers for genres, artists, albums and tracks, and raises change
 * notifications when they are replaced. The composite album-artist and album-artist-track
 * comparers read the current fields at compare time, so replacing an inner comparer changes them
 * without rebuilding them. ByYear chooses the album comparer.
 */
using MediaManager.ViewModel;
using System.Collections.Generic;
using MediaManager.Utils;

namespace MediaManager.TabMusic
{
    public class SortVm : SortBaseVm
    {
        bool byYear;
        public bool ByYear
        {
            get { return byYear; }
            // Every assignment, even of the current value, builds a new album comparer: by year,
            // or otherwise by normalized name.
            set
            {
                SetAndNotify(ref byYear, value);
                AlbumsComparer = value ?
                    Comparer<AlbumVm>.Create(CompareByYear) :
                    Comparer<AlbumVm>.Create((x, y) => ComparerHelper.CompareDefaultLast(x, y, a => a?.Entity.NormalizedName));
            }
        }

        IComparer<GenreVm> genresComparer = GenreVm.DefaultComparer;
        public IComparer<GenreVm> GenresComparer
        {
            get { return genresComparer; }
            private set { SetAndNotify(ref genresComparer, value); }
        }

        IComparer<ArtistVm> artistsComparer = ArtistVm.DefaultComparer;
        public IComparer<ArtistVm> ArtistsComparer
        {
            get { return artistsComparer; }
            private set { SetAndNotify(ref artistsComparer, value); }
        }

        IComparer<AlbumVm> albumsComparer;
        public IComparer<AlbumVm> AlbumsComparer
        {
            get { return albumsComparer; }
            private set { SetAndNotify(ref albumsComparer, value); }
        }

        IComparer<MediaFileVm> trackComparer = Comparer<MediaFileVm>.Create(CompareByTrack);
        public IComparer<MediaFileVm> TrackComparer
        {
            get { return trackComparer; }
            private set { SetAndNotify(ref trackComparer, value); }
        }

        public IComparer<AlbumVm> AlbumArtistComparer { get; private set; }
        public IComparer<MediaFileVm> AlbumArtistTrackComparer { get; private set; }

        public SortVm()
        {
            // albumsComparer is null until this line gives it its first value.
            ByYear = true;

            AlbumArtistComparer = Comparer<AlbumVm>.Create((x, y) =>
            {
                var artistCompare = artistsComparer.Compare(x?.Artist, y?.Artist);
                if (artistCompare != 0)
                    return artistCompare;

                return albumsComparer.Compare(x, y);
            });

            // The order is artist, then album, then track. The album step uses whichever comparer
            // ByYear last selected.
            AlbumArtistTrackComparer = Comparer<MediaFileVm>.Create((x, y) =>
            {
                var artistCompare = artistsComparer.Compare(x?.ArtistToUse, y?.ArtistToUse);
                if (artistCompare != 0)
                    return artistCompare;

                var albumCompare = albumsComparer.Compare(x?.Album, y?.Album);
                if (albumCompare != 0)
                    return albumCompare;

                return trackComparer.Compare(x, y);
            });

            DefaultMediaFileComparer = AlbumArtistTrackComparer;
        }

        /// <summary>
        /// Ties are broken step by step: null track numbers first, then track number, normalized
        /// title, search-result uid, and finally whether the file is a search result.
        /// CompareForNull's result is used only when it has a value.
        /// </summary>
        static int CompareByTrack(MediaFileVm x, MediaFileVm y)
        {
            var nullCompare = ComparerHelper.CompareForNull(x?.TrackNumber, y?.TrackNumber);
            if (nullCompare != null)
                return nullCompare.Value;

            var compare = ComparerHelper.CompareDefaultLast(x.TrackNumber, y.TrackNumber);
            if (compare != 0)
                return compare;

            compare = x.NormalizedTitle.CompareTo(y.NormalizedTitle);
            if (compare != 0)
                return compare;

            compare = ComparerHelper.CompareDefaultFirst(x.SearchResultUid, y.SearchResultUid);
            if (compare != 0)
                return compare;

            return x.IsSearchResult.CompareTo(y.IsSearchResult);
        }

        /// <summary>
        /// The year comparison is negated so that later years come first, and a missing album or
        /// year counts as 0. Equal years fall back to the normalized album name.
        /// </summary>
        static int CompareByYear(AlbumVm x, AlbumVm y)
        {
            var compare = -ComparerHelper.CompareDefaultFirst(x, y, a => a?.Year ?? 0);
            if (compare != 0)
                return compare;

            return ComparerHelper.CompareDefaultLast(x, y, a => a?.Entity.NormalizedName);
        }
    }
}
