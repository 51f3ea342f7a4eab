/*
 * Reuses the playlist tab logic with its own settings slot, so this view remembers a separate
 * current playlist.
 */
using MediaManager.Config;
using MediaManager.DeviceConfig;
using MediaManager.ViewModel;

namespace MediaManager.TabPlaylists {

  public class MiniPlayerVm : PlaylistsTabVm {

    #region Constructor
    internal MiniPlayerVm(DataVm dataVm, DeviceConfigVm deviceConfig) :base(dataVm, deviceConfig) {
    }
    #endregion

    /// <summary>
    /// The base class reads this in LoadFromSettings and writes it in UpdateSettings.
    /// </summary>
    protected override string CurrentPlaylist_Settings {
      get { return MoSettings.Instance.CurrentPlaylistMp; }
      set { MoSettings.Instance.CurrentPlaylistMp = value; }
    }
  }
}
