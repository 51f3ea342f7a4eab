/*
 * Declares a messenger notification that carries a naming request with a proposed name and a
 * callback for the chosen name, and the command set that the playlists tab binds to. Most commands
 * forward straight to the business logic or toggle tab view model state, and Generate broadcasts a
 * new generator view model on the default messenger. Deletion asks the user to confirm in a task
 * dialog before deleting playlists one at a time. Filter-by-artist takes the artist from a single
 * selected item and writes its name into the tab's filter text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalaSoft.MvvmLight.Messaging;
using ManagedInterfaces;
using MediaManager.Model;
using MediaManager.TabPlaylists;
using MediaManager.ViewModel;
using BelsaTra.Utils;

namespace MediaManager.TabPlaylists
{
  public class NameMessage: GalaSoft.MvvmLight.Messaging.NotificationMessageAction<string>
  {
    /// <summary>
    /// The notification string is the enum's name, so Types.Rename sends "Rename" and receivers can
    /// match on either the text or Type.
    /// </summary>
    public NameMessage(Types type, string proposedName, Action<string> callback)
      : base(type.ToString(), callback) {
      Type = type;

      ProposedName = proposedName;
    }

    public string ProposedName { get; }

    public Types Type { get; }

    public enum Types
    {
      None,
      New,
      Rename,
    }
  }
}

namespace MediaManager.TabPlaylists
{
  public class CommandsCenter : CommandsCenterBase
  {
    internal CommandsCenter(PlaylistsTabBusinessLogic businessLogic, PlaylistsTabVm tabVm)
    { BusinessLogic = businessLogic;
      TabVm = tabVm;

      New = new RelayCommand(() => businessLogic.CreateNewPlaylist(null));

      Generate = new RelayCommand(() => Messenger.Default.Send(new GeneratePlaylistVm()));

      // Can-execute is true if at least one selected wrapper's playlist can be deleted. Execute
      // drops null wrappers and null playlists before asking for confirmation.
      DeletePlaylists = CmfCommandFactory.CreateCommand<PlaylistWrapper>(
        wrappers => OnDeletePlaylists(wrappers.Select(w => w?.Playlist).NotNull()),
        wrappers => wrappers.Any(w => w?.Playlist.CanBeDeleted ?? false));

      // Enabled only for user playlists; a null wrapper disables it.
      Rename = new RelayCommand<PlaylistWrapper>(
        w => businessLogic.RenamePlaylist(w?.Playlist), w => w?.PlaylistVm.IsUserPlaylist ?? false);

      Clone = new RelayCommand<PlaylistWrapper>(businessLogic.ClonePlaylist);

      SelectInMp = new RelayCommand<PlaylistWrapper>(businessLogic.SelectInMp);

      ShowFilter = new RelayCommand(() => tabVm.Filter.IsVisible = true);
      HideFilter = new RelayCommand(() => tabVm.Filter.IsVisible = false);

      FilterByArtist = new RelayCommand(OnFilterByArtist, CanFilterByArtist);
    }

    public PlaylistsTabBusinessLogic BusinessLogic { get; }

    public PlaylistsTabVm TabVm { get; }

    public System.Windows.Input.ICommand New { get; }

    public System.Windows.Input.ICommand Generate { get; }

    public System.Windows.Input.ICommand DeletePlaylists { get; }

    public System.Windows.Input.ICommand Rename { get; }

    public System.Windows.Input.ICommand Clone { get; }

    public System.Windows.Input.ICommand ExportToFile { get; }

    public System.Windows.Input.ICommand SelectInMp { get; }

    public System.Windows.Input.ICommand ShowFilter { get; }

    public System.Windows.Input.ICommand HideFilter { get; }

    public System.Windows.Input.ICommand FilterByArtist { get; }

    /// <summary>
    /// Enabled only when exactly one item is selected and an artist can be found for it. The artist
    /// comes from an artist group row or from a track's media file. Zero items, several items, or
    /// no current playlist all give false.
    /// </summary>
    private bool CanFilterByArtist()
    {
      ObservableList<IRichViewItem> items = TabVm.CurrentPlaylist?.SelectedItems;
      if (items?.Count == 1)
      {
        ArtistVm artist = (items[0] as ArtistGroupRichItem)?.Artist ??
          (items[0] as MediaTrack)?.MediaFile?.ArtistToUse;

        return artist != null;
      }

      return false;
    }

    private void OnFilterByArtist()
    {
      // Uses the same lookup as CanFilterByArtist and takes the first selected item. If no artist
      // is found, the filter text is set to null.
      IRichViewItem item = TabVm.CurrentPlaylist.SelectedItems?.FirstOrDefault();

      ArtistVm artist = (item as ArtistGroupRichItem)?.Artist ?? (item as MediaTrack)?.MediaFile?.ArtistToUse;

      this.TabVm.Filter.Text = artist?.Name;
    }

    private void OnDeletePlaylists(IEnumerable<Playlist> playlists)
    {
      TaskDialogOptions options = new TaskDialogOptions
      {
        Content = string.Format(
          GUIUtils.GetStringResource("PlaylistDlg_Delete_AskUser_StringFormat"),
          string.Join(Environment.NewLine, playlists.Select(p => p.Name))),

        MainIcon = TaskDialogIcon.Warning,

        CommonButtons = TaskDialogCommonButtons.YesNo,
      };

      // Any result other than Yes cancels, including closing the dialog. The playlists sequence is
      // enumerated twice: once to join the names, one per line, into the prompt and once to
      // delete.
      if (TaskDialog.Show(options, null).Result != TaskDialogSimpleResult.Yes)
        return;

      playlists.ForEach(BusinessLogic.DeletePlaylist);
    }
  }
}
