using System.Linq;
using System.Windows.Input;
using ManagedInterfaces;
using MediaManager.ViewModel;

namespace MediaManager.TabPlaylists {

  /// <summary>
  /// Request for the generate-playlist dialog, sent through the default messenger. The playlist
  /// is generated around the given artist or genre; with neither the user chooses.
  /// </summary>
  public class GeneratePlaylistVm : BindableObject {

    public GeneratePlaylistVm() {
      Generate = new RelayCommand(OnGenerate, () => Artist != null || Genre != null);
    }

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

    /// <summary>
    /// Makes a user playlist named after the artist, else the genre, holding the collection's
    /// tracks of it; it can't run with neither chosen.
    /// </summary>
    public ICommand Generate { get; }

    void OnGenerate() {
      EntityGroupVm group = (EntityGroupVm)Artist ?? Genre;
      var businessLogic = MoManager.Instance.PlaylistsTabBusinessLogic;
      var playlist = businessLogic.CreateNewPlaylist(Artist?.Name ?? Genre.Name);
      if (playlist != null)
        businessLogic.AddToPlaylist(playlist, group.Files.OrderBy(f => f, MediaFileVm.DefaultComparer).Select(f => f.Entity));
    }
  }
}
