/*
 * Keeps the playlist sidebar: a flat wrapper list shown sorted and grouped by header type, the
 * current selection, and a recently used group saved to settings. Selecting a wrapper hides the
 * old playlist, shows the new one, clears new-file counts, moves a non-smart playlist to the top
 * of the recent group and saves settings. OnInitializing links the playlists added so far to a
 * shared media file collection, and AddPlaylists links later ones.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using MediaManager.Config;
using MediaManager.DeviceConfig;
using MediaManager.Model;
using MediaManager.SpecializedCollections;
using MediaManager.ViewModel;
using BelsaTra.Utils;
using static MediaManager.TabPlaylists.PlaylistWrapper;

namespace MediaManager.TabPlaylists {
  public class PlaylistsTabVm : TabBaseVm {

    #region Constructor
    internal PlaylistsTabVm(DataVm dataVm, DeviceConfigVm deviceConfig) :base(dataVm, deviceConfig) {
      base.Filter = new FilterVm();

      Sort.DefaultMediaFileComparer = MediaFileVm.DefaultComparer;
    }
    #endregion

    #region Data

    #region PlaylistsView
    /// <summary>
    /// The view is built on first read, so the refresh in OnCurrentWrapperChanged does nothing
    /// before then. Sorting by HeaderType orders the groups by enum value: Invalid, RecentlyUsed,
    /// SmartLists, User, RecordingSession.
    /// </summary>
    ListCollectionView playlistsView;
    public ListCollectionView PlaylistsView {
      get {
        if (playlistsView == null) {
          playlistsView = new ListCollectionView(allWrappers);
          playlistsView.SortDescriptions.Add(new SortDescription(nameof(PlaylistWrapper.HeaderType), ListSortDirection.Ascending));
          playlistsView.GroupDescriptions.Add(new PropertyGroupDescription(nameof(PlaylistWrapper.HeaderType)));
        }

        return playlistsView;
      }
    }
    #endregion

    #region AllWrappers
    /// <summary>
    /// Recent wrappers share their PlaylistVm with the playlist's own wrapper and are inserted at
    /// the front, so FirstOrDefault lookups find them first.
    /// </summary>
    readonly ObservableList<PlaylistWrapper> allWrappers = new ObservableList<PlaylistWrapper>();

    internal ObservableList<PlaylistWrapper> AllWrappers => allWrappers;
    #endregion

    #region AllPlaylists
    /// <summary>
    /// Recent wrappers are skipped so that no playlist is yielded twice.
    /// </summary>
    public IEnumerable<PlaylistVm> AllPlaylists => 
      allWrappers.Where(w => w.HeaderType != HeaderTypes.RecentlyUsed).Select(w => w.PlaylistVm);

    public IEnumerable<PlaylistVm> UserPlaylists => AllPlaylists.Where(p => p.IsUserPlaylist);
    #endregion

    #region MediaFilesView
    InOutCollection<FileVm, MediaFileVm> mediaFilesView;

    public InOutCollection<FileVm, MediaFileVm> MediaFilesView => mediaFilesView;
    #endregion

    public new CommandsCenter Commands {
      get { return base.Commands as CommandsCenter; }
      set { base.Commands = value; }
    }

    public new FilterVm Filter => base.Filter as FilterVm;

    #endregion

    #region public override IEnumerable<FileVm> FilteredFiles
    /// <summary>
    /// shows all files from all tracks
    /// </summary>
    public override IEnumerable<FileVm> FilteredFiles => ((IEnumerable<FileVm>)CurrentPlaylist?.MediaTracks.SelectMany(mt => mt.TrackItem.MediaFiles)) ?? new List<FileVm>();
    #endregion

    public DuplicatesConfig Duplicates => DuplicatesConfig.PlaylistDuplicates;

    #region CurrentWrapper
    PlaylistWrapper currentWrapper;
    public PlaylistWrapper CurrentWrapper {
      get {
        return currentWrapper;
      }
      set {
        // Null is ignored, so a failed lookup keeps the old selection, and reselecting the same
        // wrapper changes nothing.
        if (value == null || value == currentWrapper)
          return;

        var old = currentWrapper;
        SetAndNotify(ref currentWrapper, value, nameof(CurrentWrapper), nameof(CurrentPlaylist));

        OnCurrentWrapperChanged(old, value);

        // This runs after the handler, so the saved recent list already includes the handler's
        // insertion and trimming.
        UpdateSettings();
      }
    }
    #endregion
    #region public PlaylistVm CurrentPlaylist
    /// <summary>
    /// can be slow, be careful!
    /// </summary>
    public PlaylistVm CurrentPlaylist {
      get {
        return currentWrapper?.PlaylistVm;
      }
      set {
        // If the playlist is among the recent entries, its recent wrapper comes first and is
        // chosen, and the recent order stays unchanged.
        CurrentWrapper = allWrappers.FirstOrDefault(w => w.PlaylistVm == value);
      }
    }
    #endregion
    #region internal void SetCurrentPlaylist(MP.Playlist playlist, bool useRecentGroup)
    /// <summary>
    /// Example: P exists only in the User group. The first pass selects that wrapper, whose handler
    /// inserts a recent wrapper at index 0, and the second pass finds that one first and selects
    /// it. If P was already recent, both passes match the same wrapper.
    /// </summary>
    internal void SetCurrentPlaylist(Playlist playlist, bool useRecentGroup) {
      CurrentWrapper = allWrappers.FirstOrDefault(w => w.PlaylistVm.Playlist == playlist);

      if (useRecentGroup)
        SetCurrentPlaylist(playlist, false);
    }
    #endregion

    #region OnInitializing()
    /// <summary>
    /// Creates mediaFilesView, which OnInitialized, AddPlaylists and RegisterUpdatedHandler use.
    /// Files flagged as recording in progress are excluded. Only the wrappers present at this point
    /// are linked, and AddPlaylists links later ones.
    /// </summary>
    protected override void OnInitializing() {
      // do not update the file list on every change
      mediaFilesView = new InOutCollection<FileVm, MediaFileVm>(DataVm.AllFiles, true) {
        InputFilter = f => !f.Entity.TemporaryStates.HasFlag(TemporaryStates.RecordingInProgress),
        DebugName = "Playlist all media files"
      };

      // filter changed => update all playlist track list views
      Filter.PropertyChanged += (s, e) => AllPlaylists.ForEach(p => p.Tracks?.ApplyFilter());

      // link playlist to the root parent
      allWrappers.ForEach(w => w.PlaylistVm.LinkToParent(mediaFilesView));
    }
    #endregion
    protected override void OnInitialized() {
      mediaFilesView.ResetAndUpdate();
    }

    #region internal void OnCurrentWrapperChanged(PlaylistWrapper oldValue, PlaylistWrapper newValue)
    internal void OnCurrentWrapperChanged(PlaylistWrapper oldValue, PlaylistWrapper newValue) {
      if (oldValue != null)
        oldValue.PlaylistVm.IsVisible = false;

      if (newValue == null)
        return;

      newValue.PlaylistVm.IsVisible = true;
      newValue.PlaylistVm.NewFilesCount = 0; // no notification in a playlist

      // reset new files for all smart lists if we open the first playlist in a group
      if (newValue.HeaderType == HeaderTypes.SmartLists) {
        // Selecting any smart list clears the counts of every smart playlist.
        var smartPlaylists = AllPlaylists.Where(p => p.IsSmartPlaylist);
        smartPlaylists.ForEach(p => p.NewFilesCount = 0);
      }

      // update the recently-used list
      if (newValue.HeaderType == HeaderTypes.RecentlyUsed || newValue.HeaderType == HeaderTypes.SmartLists)
        return;

      // This is a deferred query: each use re-reads allWrappers, so the trim below sees the
      // insertion.
      var recentUsed = allWrappers.Where(w => w.HeaderType == HeaderTypes.RecentlyUsed);
      var existing = recentUsed.Where(w => w.PlaylistVm == newValue.PlaylistVm).FirstOrDefault();
      if (existing != null)
        allWrappers.Remove(existing);

      allWrappers.Insert(0, new PlaylistWrapper(newValue.PlaylistVm, HeaderTypes.RecentlyUsed));

      // keep only 5 in the list
      existing = recentUsed.Skip(5).FirstOrDefault();
      // Example: with recent entries A to E, opening F gives F, A, B, C, D, E. Skip(5) yields E,
      // which is removed, leaving five. Only one entry is removed per selection.
      if (existing != null)
        allWrappers.Remove(existing);

      // resort the CollectionView only after everything is changed
      playlistsView?.Refresh();
    }
    #endregion

    #region internal void AddPlaylists(params MP.Playlist[] playlists)
    internal void AddPlaylists(params Playlist[] playlists) {
      // Before initialization, linking is left to OnInitializing.
      var vms = playlists.Select(p => new PlaylistVm(this, p)).ToArray();

      allWrappers.AddRange(vms.Select(l => new PlaylistWrapper(l, GetHeaderType(l))));

      if (IsInitialized)
        vms.ForEach(l => l.LinkToParent(mediaFilesView));
    }
    #endregion
    #region internal void Remove(MP.Playlist playlist)
    internal void Remove(Playlist playlist) {
      // The first match only serves to detach the tracks once. RemoveWhere then drops every
      // wrapper of the playlist, recent ones included, and SetLast100IfNeeded reselects if the
      // current wrapper was among them.
      PlaylistWrapper w = allWrappers.FirstOrDefault(x => x.Playlist == playlist);
      if (w == null)
        return;

      w.PlaylistVm.Tracks?.Detach();

      allWrappers.RemoveWhere(x => x.Playlist == playlist);
      SetLast100IfNeeded();
    }
    #endregion
    #region internal void RemoveAllUserPlaylists()
    internal void RemoveAllUserPlaylists() {
      // Each playlist is detached once, and the RemoveWhere also drops their recent wrappers,
      // since those share the view model. The selection is not reset here.
      UserPlaylists.ForEach(p => p.Tracks?.Detach());
      allWrappers.RemoveWhere(w => w.PlaylistVm.IsUserPlaylist);
    }
    #endregion

    #region private static HeaderTypes GetHeaderType
    /// <summary>
    /// Playlist types other than smart or user get Invalid, the lowest value, which sorts as the
    /// first group.
    /// </summary>
    private static HeaderTypes GetHeaderType(PlaylistVm playlist) {
      switch (playlist.Playlist) {
        case SmartPlaylist _:
          return HeaderTypes.SmartLists;
        case UserPlaylist _:
          return HeaderTypes.User;
      }

      return HeaderTypes.Invalid;
    }
    #endregion

    #region protected virtual string CurrentPlaylist_Settings
    /// <summary>
    /// Holds the current playlist's Uid, and MiniPlayerVm redirects it to another setting.
    /// </summary>
    protected virtual string CurrentPlaylist_Settings {
      get { return MoSettings.Instance.CurrentPlaylist; }
      set { MoSettings.Instance.CurrentPlaylist = value; }
    }
    #endregion

    #region internal void LoadFromSettings()
    /// <summary>
    /// Stored Uids are matched only against user playlists already added; unmatched ones are
    /// dropped and the stored order is kept. If the saved current Uid matches nothing, the null is
    /// ignored and SetLast100IfNeeded falls back to the first smart list when nothing is selected.
    /// </summary>
    internal void LoadFromSettings() {
      var userPlaylists = UserPlaylists;

      // try to find all recently used playlists in stored in settings
      var vms = MoSettings.Instance.RecentPlaylists.Select(u => userPlaylists.FirstOrDefault(l => l.Playlist.Uid == u)).NotNull();
      allWrappers.InsertRange(0, vms.Select(p => new PlaylistWrapper(p, HeaderTypes.RecentlyUsed)));

      // find current playlist to select and remember if playlist not found
      CurrentWrapper = allWrappers.FirstOrDefault(w => w.PlaylistVm.Playlist.Uid == CurrentPlaylist_Settings);

      SetLast100IfNeeded();
    }
    #endregion

    #region private void UpdateSettings()
    private void UpdateSettings() {
      // Uids are saved newest first, the order in which LoadFromSettings restores them.
      MoSettings.Instance.RecentPlaylists = allWrappers.Where(w => w.HeaderType == HeaderTypes.RecentlyUsed).Select(w => w.PlaylistVm.Playlist.Uid).ToArray();
      CurrentPlaylist_Settings = CurrentPlaylist?.Playlist.Uid;
    }
    #endregion

    #region private void SetLast100IfNeeded()
    /// <summary>
    /// Uses the first SmartLists wrapper in list order; if none exists, the setter ignores the
    /// null.
    /// </summary>
    private void SetLast100IfNeeded() {
      // set wrapper to the <Last 100 Tracks> if we current wrapper is removed from collection
      if (currentWrapper == null || !allWrappers.Contains(currentWrapper))
        CurrentWrapper = allWrappers.FirstOrDefault(w => w.HeaderType == HeaderTypes.SmartLists);
    }
    #endregion

    /// <summary>
    /// This needs mediaFilesView, so call it only after OnInitializing.
    /// </summary>
    internal override void RegisterUpdatedHandler(EventHandler updatedHandler) {
      mediaFilesView.Updated += updatedHandler;
    }
  }
}
