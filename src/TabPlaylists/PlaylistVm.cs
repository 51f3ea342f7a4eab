/*
 * Wraps a Playlist model for the playlists tab and exposes values derived from its tracks: media
 * files, playability, total time, plugin names and counts. Nothing is derived until LinkToParent
 * builds a track view, choosing a user-list or smart-list view by the playlist's runtime type.
 * Until then Tracks is null and every derived sequence is empty. Changes to the sort settings are
 * pushed into the view's comparers and grouping. Track updates re-raise the derived properties and
 * refresh the cached count and display data. A companion class exposes the playlist name as an
 * editable property.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using TormeraItems;
using ManagedInterfaces;
using ManagedInterfaces.EditableItems;
using MediaManager.EF;
using MediaManager.Model;
using MediaManager.SpecializedCollections;
using MediaManager.ViewModel;
using BelsaTra.Utils;

namespace MediaManager.TabPlaylists
{
  internal class PlaylistItemDisplayData: ItemDisplayData
  {
    private readonly PlaylistVm playlistVm;

    public PlaylistItemDisplayData(PlaylistVm playlistVm)
    {
      this.playlistVm = playlistVm;
    }

    /// <summary>
    /// Play is allowed only when the base allows it and at least one media file is playable.
    /// </summary>
    public override bool CanStartPlay => base.CanStartPlay && playlistVm.IsPlayable;

    internal void NotifyAll()
    {
      base.NotifyAll();
    }
  }

  public class PlaylistVm: BindableObject, IItemDisplayDataProvider
  {
    private CountInfo countInfo;
    private int newFilesCount;

    private PlaylistItemDisplayData itemDisplay;
    private bool isVisible = true;

    public PlaylistVm(PlaylistsTabVm tabVm, Playlist playlist)
    {
      TabVm = tabVm;

      Playlist = playlist;

      EditableData = new PlaylistEditableData(playlist);

      this.Sort = new SortVm(playlist);

      // Any change to the selection raises a change for SelectedItems itself, so bindings to the
      // whole list re-read it.
      this.SelectedItems.CollectionChanged += (s, e) => Notify(nameof(this.SelectedItems));

      // A model rename re-raises both the read-only Name and the editable Name property.
      playlist.IfPropertyChanged(() =>
      {
        Notify(nameof(this.Name));
        this.EditableData?.Name.Notify();
      }, nameof(Playlist.Name));
    }

    public PlaylistsTabVm TabVm { get; }

    public Playlist Playlist { get; }

    public PlaylistEditableData EditableData { get; }

    public TrackRichView_Playlist Tracks { get; private set; }

    /// <summary>
    /// Before LinkToParent, or for playlist kinds it skips, this yields an empty array.
    /// </summary>
    public IEnumerable<MediaTrack> MediaTracks => Tracks?.OfType<MediaTrack>() ?? new MediaTrack[0];

    public IEnumerable<MediaFileVm> MediaFiles => MediaTracks.Select(t => t.MediaFile).NotNull();

    public ObservableList<IRichViewItem> SelectedItems { get; } = new ObservableList<IRichViewItem>();

    public string Name => Playlist.Name;

    public bool HasSpotifyLinks => MediaFiles.NotNull().Any(f => f?.Entity.MusicSearch?.PluginName?.Contains("Spotify") ?? false);

    /// <summary>
    /// Null or empty plugin names are dropped and repeats are removed, so files naming "X", "X" and
    /// nothing give ["X"].
    /// </summary>
    public List<string> RequiredPluginsNames => 
      MediaFiles.Select(f => f?.Entity.MusicSearch?.PluginName).NotNullOrEmpty().Distinct().ToList();

    /// <summary>
    /// Created lazily and cached. Only smart playlists pass a duplicates configuration.
    /// </summary>
    public CountInfo CountInfo => countInfo ?? (countInfo = new CountInfo(
      this.MediaFiles,
      Playlist.Type == PlaylistTypes.Smart ? DuplicatesConfig.PlaylistDuplicates : null));

    public int NewFilesCount
    {
      get => this.newFilesCount;
      set => SetAndNotify(ref newFilesCount, value);
    }

    /// <summary>
    /// Tests the runtime type, not the Type property.
    /// </summary>
    public bool HasDuplicates => this.Playlist is SmartPlaylist;

    public bool IsUserPlaylist => Playlist.Type == PlaylistTypes.User;

    public bool IsSmartPlaylist => Playlist.Type == PlaylistTypes.Smart;

    public bool IsInplacePlaylist => Playlist.Type == PlaylistTypes.InPlaceFolder;

    public bool IsPlayable => this.MediaFiles.NotNull().Any(f => f.IsPlayable);

    public SortVm Sort { get; }

    /// <summary>
    /// Sums the ticks of playable files only, so 2 min plus 3 min gives 5 min, and no playable
    /// files gives zero.
    /// </summary>
    public TimeSpan TotalTime
    {
      get
      {
        List<MediaFileVm> playableFiles = this.MediaFiles.NotNull().Where(f => f.IsPlayable).ToList();

        return playableFiles.Any() ?
          TimeSpan.FromTicks(playableFiles.Sum(f => f.Entity.DurationTicks)) : TimeSpan.Zero;
      }
    }
    
    public bool IsVisible
    {
      get => this.isVisible;
      set
      {
        // The value is forwarded to the view only when SetAndNotify reports a change.
        if (SetAndNotify(ref this.isVisible, value) && this.Tracks != null)
          this.Tracks.IsVisible = value;
      }
    }

    /// <summary>
    /// For playlists that are neither user nor smart, such as in-place folders, this returns
    /// without creating a view.
    /// </summary>
    internal void LinkToParent(IOutputCollection<MediaFileVm> filteredFilesView)
    {
      TrackRichView_Playlist tracks;

      switch (this.Playlist)
      {
        case UserPlaylist up:
          tracks = 
            new TrackRichView_UserList(filteredFilesView, up, this.TabVm.Filter)
            { 
              MediaTrackComparer = this.Sort.MediaTrackComparer,
            };
          break;

        case SmartPlaylist sp:
          tracks = new TrackRichView_SmartList(
            filteredFilesView, sp, TabVm.Filter, TabVm.Duplicates)
          { 
            TrackItemComparer = this.Sort.TrackItemComparer,
          };
          break;

        default:
          return;
      }

      tracks.DebugName = $"Tracks for {Playlist.Name}";
      // The new view starts with the visibility already stored here.
      tracks.IsVisible = this.isVisible;

      tracks.Updated += Tracks_Updated;

      Tracks = tracks;
      Notify(nameof(Tracks));

      // MediaFiles reads Tracks when it is enumerated. A CountInfo built before this point would
      // have captured the empty sequence, so the cache is dropped and rebuilt on the next read.
      countInfo = null;
      Notify(nameof(CountInfo));

      this.Sort.PropertyChanged += (s, e) => OnSortPropertyChanged(e.PropertyName);

      // These two calls apply the current sort and grouping to the new view right away.
      OnSortPropertyChanged(nameof(this.Sort.CurrentSort));
      OnSortPropertyChanged(nameof(this.Sort.CurrentGroup));
    }

    private void Tracks_Updated(object sender, EventArgs e)
    {
      Notify(nameof(IsPlayable));
      Notify(nameof(HasSpotifyLinks));
      Notify(nameof(RequiredPluginsNames));
      Notify(nameof(TotalTime));

      // Only refreshed if already created, through CountInfo or getDisplayItem.
      this.countInfo?.UpdateCount();
      this.itemDisplay?.NotifyAll();
    }

    private void OnSortPropertyChanged(string propertyName)
    {
      TrackRichView_Playlist t = this.Tracks;
      if (t == null)
        return;

      switch (propertyName)
      {
        // A sort change sets both comparers and forces a resort; a grouping change only sets
        // GroupType.
        case nameof(this.Sort.CurrentSort):
          t.MediaTrackComparer = this.Sort.MediaTrackComparer;
          t.TrackItemComparer = this.Sort.TrackItemComparer;
          t.Resort();
          break;

        case nameof(this.Sort.CurrentGroup):
          t.GroupType = this.Sort.CurrentGroup;
          break;
      }
    }

    #region IItemDisplayDataProvider

    ItemDisplayData IItemDisplayDataProvider.getDisplayItem()
    {
      // Created on first request and reused afterwards.
      return this.itemDisplay = this.itemDisplay ?? new PlaylistItemDisplayData(this);
    }

    #endregion
  }

  public class PlaylistEditableData: EditableData<Playlist>
  {
    public PlaylistEditableData(Playlist target) : base(target)
    {
      Name = this.NewEditablePropety(nameTemplate);
    }

    public IEditableProperty<string> Name { get; }

    /// <summary>
    /// One static template is shared by all instances. The setter target is evaluated when the type
    /// is initialized, so MoManager.Instance must already hold its business logic then. The last
    /// argument is a predicate that is true for smart playlists.
    /// </summary>
    private static readonly EditablePropertyTemplate<Playlist, string> nameTemplate =
        new EditablePropertyTemplate<Playlist, string>(
          p => p.Name, MoManager.Instance.PlaylistsTabBusinessLogic.SetPlaylistName,
          p => p.Type == PlaylistTypes.Smart);
  }

}
