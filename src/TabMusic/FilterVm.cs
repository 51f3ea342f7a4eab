/*
 * Text filter for music files that narrows the search text to titles, artists or albums according
 * to FilterTextMode, which resets to All along with the other filter defaults.
 */
using System.Collections.Generic;
using MediaManager.ViewModel;

namespace MediaManager.TabMusic
{
    public class FilterVm : ExtendedFilterVm
    {
        private FilterTextModes filterTextMode = FilterTextModes.All;

        public List<FilterTextModes> AllowedFilterTextModes { get; } = new List<FilterTextModes>()
        {
            FilterTextModes.All,
            FilterTextModes.OnlyArtists,
            FilterTextModes.OnlyAlbums,
            FilterTextModes.OnlyTitles,
        };

        public FilterTextModes FilterTextMode
        {
            get { return filterTextMode; }
            set { SetInternal(ref filterTextMode, value, "FilterTextMode"); }
        }

        protected override bool PassText(MediaFileVm file)
        {
            var mf = file.Entity;

            // Each flag set on the mode adds its fields, checked in turn, and the first match
            // wins. A mode with none of these flags fails every file here.
            if (filterTextMode.HasFlag(FilterTextModes.OnlyTitles) &&
                PassText(file.NormalizedTitle))
                return true;

            // Artist mode matches either the track artist or the album artist.
            if (filterTextMode.HasFlag(FilterTextModes.OnlyArtists) &&
                (PassText(mf.NormalizedArtist) || PassText(mf.NormalizedAlbumArtist)))
                return true;

            if (filterTextMode.HasFlag(FilterTextModes.OnlyAlbums) &&
                PassText(mf.NormalizedAlbum))
                return true;

            return false;
        }

        public override bool Pass(MediaFileVm file)
        {
            return base.Pass(file);
        }

        protected override void OnResetToDefault()
        {
            base.OnResetToDefault();
            filterTextMode = FilterTextModes.All;
        }
    }
}
