namespace MediaManager.TabPlaylists {

  /// <summary>
  /// Told by the PlaylistsSynchronizer when the stored user playlists change under the views.
  /// </summary>
  public interface IPlaylistSynchronizerNotifier {

    /// <summary>
    /// The user's account changed; the playlists stored for it may refer to files that are gone.
    /// </summary>
    void playlistSynchronizerAccountChanged();

    /// <summary>
    /// The stored playlists were loaded again and the views must be rebuilt from them.
    /// </summary>
    void playlistSynchronizerRefresh();
  }
}
