/*
 * Pairs a playlist view model with the sidebar group it is listed under. This lets one playlist
 * appear twice: once in its own group and once among the recently used entries.
 */
using ManagedInterfaces;
using MediaManager.Model;
using BelsaTra.Utils;

namespace MediaManager.TabPlaylists {
  /// <summary>
  /// This class represents every header element in the sidebar list, be it real playlist or 'separator'.
  /// </summary>
  public class PlaylistWrapper : BindableObject, TormeraItems.IItemDisplayDataProvider {

    #region public enum HeaderTypes
    /// <summary>
    /// Declaration order is the sidebar group order, because the playlists view sorts wrappers
    /// ascending by this value.
    /// </summary>
    public enum HeaderTypes {
      Invalid,
      RecentlyUsed,
      SmartLists,
      User,
      RecordingSession,
    }
    #endregion

    #region public PlaylistWrapper(PlaylistVm playlistVm, HeaderTypes headerType)
    public PlaylistWrapper(PlaylistVm playlistVm, HeaderTypes headerType) {
      PlaylistVm = playlistVm;
      HeaderType = headerType;
    }
    #endregion
    #region public HeaderTypes HeaderType
    public HeaderTypes HeaderType { get; }
    #endregion

    #region public PlaylistVm PlaylistVm
    public PlaylistVm PlaylistVm { get; }
    #endregion
    #region public Playlist Playlist
    public Playlist Playlist => PlaylistVm.Playlist;
    #endregion

    /// <summary>
    /// Display data comes from the wrapped playlist, so all wrappers of one playlist look the same.
    /// </summary>
    TormeraItems.ItemDisplayData TormeraItems.IItemDisplayDataProvider.getDisplayItem() =>((TormeraItems.IItemDisplayDataProvider)PlaylistVm).getDisplayItem();
  }
}
