/*
 * Matches a media file by its artist's normalized name, and tries the normalized title only when
 * that fails.
 */
using MediaManager.ViewModel;

namespace MediaManager.TabPlaylists {

  public class FilterVm : FilterBaseVm {

    #region public bool Pass(MediaFileVm file)
    public bool Pass(MediaFileVm file) {
      return PassText(file.ArtistToUse?.Entity.NormalizedName) || PassText(file.NormalizedTitle);
    }
    #endregion
  }
}
