using ManagedInterfaces;
using MediaManager.ViewModel;

namespace MediaManager.TabPlaylists {

  /// <summary>
  /// Request for the generate-playlist dialog, sent through the default messenger. The playlist
  /// is generated around the given artist or genre; with neither the user chooses.
  /// </summary>
  public class GeneratePlaylistVm : BindableObject {

    #region Artist
    ArtistVm artist;
    public ArtistVm Artist {
      get { return artist; }
      set { SetAndNotify(ref artist, value, nameof(Artist)); }
    }
    #endregion

    #region Genre
    GenreVm genre;
    public GenreVm Genre {
      get { return genre; }
      set { SetAndNotify(ref genre, value, nameof(Genre)); }
    }
    #endregion
  }
}
