/*
 * Connects the playlists tab and the mini player to a playlist synchronizer, keeping both view
 * models' playlist lists and the synchronizer's stored playlists in step. Each edit (create, add,
 * insert, remove, move, rename, clone, delete) is applied to the in-memory playlist and then
 * handed to the synchronizer, after which the affected track views and the overview data are
 * refreshed. Initialize must run after construction: it registers this object as the
 * synchronizer's notifier, adds three smart playlists and loads the user playlists, and later
 * refresh notifications rebuild the user lists. Playlists currently receiving search results are
 * tracked in a shared list so that automatic appending of new recordings skips search-result files
 * for them. M3U, M3U8 and PLS files can also be imported and exported.
 */
using TormeraComponents.TormeraSync;
using TormeraComponents.MM;
using GalaSoft.MvvmLight.Messaging;
using ManagedInterfaces;
using MediaManager.Config;
using MediaManager.IO;
using MediaManager.Model;
using MediaManager.Scanning;
using MediaManager.Utils;
using MediaManager.ViewModel;
using BelsaTra.Utils;
using SearchMusic;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;

namespace MediaManager.TabPlaylists
{
  public class PlaylistsTabBusinessLogic : IPlaylistsTabBusinessLogic, IPlaylistSynchronizerNotifier
  {
    PlaylistsSynchronizer playlistsSynchronizer = new PlaylistsSynchronizer();
    /// <summary>
    /// Playlists that are currently being filled from search results; AddToLinkedPlaylists checks
    /// it so those search-result files are not appended a second time. Entries are added and
    /// removed in pairs by the search-result overloads, and because it is a list, nested calls for
    /// one playlist keep it marked until the last one finishes.
    /// </summary>
    List<UserPlaylist> dontAppendnewSearchResults = new List<UserPlaylist>();

    internal PlaylistsTabBusinessLogic(PlaylistsTabVm playlistsTabVm, MiniPlayerVm miniPlayerVm)
    {
      Vm = playlistsTabVm;
      MiniPlayerVm = miniPlayerVm;

      // Both view models get their own CommandsCenter bound to this logic, so commands from either
      // view go through the same methods.
      playlistsTabVm.Commands = new CommandsCenter(this, playlistsTabVm);
      miniPlayerVm.Commands = new CommandsCenter(this, miniPlayerVm);

      // The third argument makes the registration also receive messages sent as subclasses of
      // Playlist, so a UserPlaylist sent under the sort token gets its description saved, while
      // smart playlists are ignored.
      Messenger.Default.Register<Playlist>(this, SortVm.Token, true,
        p =>
        {
          if (p is UserPlaylist userPlaylist)
          {
            playlistsSynchronizer.SaveChanges(userPlaylist.PlaylistDescription);
          }
        });
    }

    public PlaylistsTabVm Vm { get; }

    public MiniPlayerVm MiniPlayerVm { get; }

    public bool RemoveBrokenEntriesAtNextRefresh { get; internal set; }

    // ################################

    internal void Initialize()
    {
      // Must run before GetPlaylists is used in LoadUserLists, and registers this object to
      // receive the account-changed and refresh callbacks.
      playlistsSynchronizer.Initialize(this);

      var smartPlaylists = new SmartPlaylist[] { new SmartPlaylist(100), new SmartPlaylist(1000), new SmartPlaylist(10000) };

      AddPlaylists(smartPlaylists);

      LoadUserLists();

      // Whenever the mini player's current wrapper changes, or any playlist notification arrives,
      // the append flags of the current user playlist are written to the settings.
      MiniPlayerVm.IfPropertyChanged(SaveAppendNewRecordingsSettings, nameof(MiniPlayerVm.CurrentWrapper));

      Messenger.Default.Register<Playlist>(this, MessengerTokens.Notify, _ => SaveAppendNewRecordingsSettings());
    }

    /// <summary>
    /// Rebuilds all user playlists in both views from the synchronizer, restoring append flags
    /// around the rebuild, and optionally purges entries whose files are gone. Called at start, on
    /// synchronizer refresh, after moves and recursively after a purge.
    /// </summary>
    private void LoadUserLists()
    {
      // Append-Einstellungen der Mini-Player-Playlisten merken
      var appendPlaylists = MiniPlayerVm.UserPlaylists
          .Where(p => p.Playlist.AppendNewRecordings)
          .ToDictionary(p => p.Playlist.Uid, p => p.Playlist.AppendToBottom);

      Vm.RemoveAllUserPlaylists();
      MiniPlayerVm.RemoveAllUserPlaylists();

      var userLists = playlistsSynchronizer.GetPlaylists()
        .Select(d => new UserPlaylist(d, playlistsSynchronizer.GetTrackList(d.GetUUID()))).ToArray();

      AddPlaylists(userLists);

      Vm.LoadFromSettings();
      MiniPlayerVm.LoadFromSettings();

      // Append-Einstellungen aus den Settings wiederherstellen
      if (MiniPlayerVm.CurrentPlaylist?.Playlist is UserPlaylist currP)
      {
        currP.AppendNewRecordings = MoSettings.Instance.AppendNewRecordings;
        currP.AppendToBottom = MoSettings.Instance.AppendToBottom;
      }

      foreach (var pl in MiniPlayerVm.UserPlaylists.Select(p => p.Playlist))
      {
        if (appendPlaylists.TryGetValue(pl.Uid, out var appendToBottom))
        {
          pl.AppendNewRecordings = true;
          pl.AppendToBottom = appendToBottom;
        }
      }

      // "defekte" Einträge aus der Playlist löschen (wenn die aufrufende Funktion im TabOverview es will UND es welche gibt)
      if (RemoveBrokenEntriesAtNextRefresh)
      {
        // Cleared before the purge so the recursive LoadUserLists call below does not purge again.
        RemoveBrokenEntriesAtNextRefresh = false;

        // "lock" und "Fehlerkreuz" ausblenden, falls damit gerade ein 'Kein File' angezeigt wird
        MiniPlayerVm.MediaFilesView?.Reset();

        // An entry is removed when its track has no media file and either its device is gone, or
        // the device is online and not mobile, so offline devices and mobile devices keep their
        // entries. Distinct collapses the same entry reached through more than one playlist.
        var entriesToRemove = MiniPlayerVm.UserPlaylists.SelectMany(p => p.MediaTracks).OfType<UserMediaTrack>()
        .Where(t => t.MediaFile == null).ToList() // Kein MediaFile darf nicht mehr sein, wenn das Device bereits entfernt wurde
        .Where(t => t.Device == null // Entweder ist das Device selbst bereits entfernt...
        || (t.Device.IsOnline && !(t.Device.Type == DeviceTypes.Mobile))) // ...oder es muss online sein und darf nicht zu Mobile gehören
        .Select(t => t.Entry).Distinct().ToArray();

        if (entriesToRemove.Length > 0)
        {
          TaskDialog.ShowMessage(string.Format(GUIUtils.GetStringResource(entriesToRemove.Length == 1 ? "DeleteFiles_RemoveFromPlaylists_Single" : "DeleteFiles_RemoveFromPlaylists_Multiple"),
            entriesToRemove.Length), TaskDialogCommonButtons.Close);

          playlistsSynchronizer.RemoveTracks(entriesToRemove);

          // Reloads so both views reflect the removed entries; the flag is already false, so this
          // runs once.
          LoadUserLists();
        }
      }
    }

    /// <summary>
    /// Only user playlists carry append flags; with a smart or no current playlist the settings
    /// stay as they are.
    /// </summary>
    private void SaveAppendNewRecordingsSettings()
    {
      if (MiniPlayerVm.CurrentPlaylist?.Playlist is UserPlaylist p)
      {
        MoSettings.Instance.AppendNewRecordings = p.AppendNewRecordings;
        MoSettings.Instance.AppendToBottom = p.AppendToBottom;
      }
    }

    private void AddPlaylists(params Playlist[] playlists)
    {
      Vm.AddPlaylists(playlists);
      MiniPlayerVm.AddPlaylists(playlists);
    }

    /// <summary>
    /// Adds the playlist to both views and, unless select is false, makes it current in both.
    /// </summary>
    private void AddPlaylist(Playlist playlist, bool select = true)
    {
      AddPlaylists(playlist);

      if (select)
      {
        Vm.SetCurrentPlaylist(playlist, true);
        MiniPlayerVm.SetCurrentPlaylist(playlist, true);
      }
    }

    // ################################

    public UserPlaylist CreateNewPlaylist(string name = null)
    {
      // Without a name, a proposed unique name is offered through GetFinalName; an empty result
      // means the naming prompt gave no name, and null is returned without creating anything.
      if (string.IsNullOrEmpty(name))
      {
        name = GetFinalName(NameMessage.Types.New,
          NameHelper.GetProposedName(GUIUtils.GetStringResource("TabPlaylists_ProposedName_New"),
            Vm.AllPlaylists.Select(p => p.Name), false));
      }

      if (string.IsNullOrEmpty(name)) return null;

      // The synchronizer creates the stored playlist first, and its UUID becomes the identity of
      // the local description.
      var uuid = playlistsSynchronizer.AddNew(name, new List<PlaylistEntry>());

      var descr = new PlaylistDescription() { Name = name };
      descr.SetUUID(uuid);
      var playlist = new UserPlaylist(descr, new PlaylistEntry[0]);

      AddPlaylist(playlist);

      return playlist;
    }

    string IPlaylistsTabBusinessLogic.CreateNewPlaylist(string name)
    {
      return CreateNewPlaylist(name)?.Uid;
    }

    /// <summary>
    /// Falls back to a newly created playlist when the Uid is not found among the tab's user
    /// playlists, and stops if creation was cancelled.
    /// </summary>
    public async void AddToPlaylist(string playlistUid, IEnumerable<SearchResultData> searchResults)
    {
      var playlist = Vm.UserPlaylists.FirstOrDefault(p => p.Playlist?.Uid == playlistUid)?.Playlist as UserPlaylist
        ?? CreateNewPlaylist();

      if (playlist == null) return;

      try
      {
        // notwendig, um zu verhindern, dass die Tracks NACH der Hinzufügung noch verdoppelt werden.
        dontAppendnewSearchResults.Add(playlist);

        MoManager moManager = MoManager.Instance;
        // Adding the search results yields media files; the wait lets the data settle before
        // entries are built from them, while the playlist is still marked in
        // dontAppendnewSearchResults.
        MediaFile[] mediaFiles = moManager.AddSearchResults(searchResults, false);

        await moManager.Data.WaitAsync();

        AddToPlaylist(playlist, mediaFiles);
      }
      finally
      {
        dontAppendnewSearchResults.Remove(playlist);
      }
    }

    /// <summary>
    /// A null playlist triggers creation of a new one. Files without a device MbsId yield no entry
    /// and are skipped. AppendToBottom decides between appending and inserting at index 0, and the
    /// local list and the synchronizer receive the same change.
    /// </summary>
    public void AddToPlaylist(UserPlaylist playlist, IEnumerable<MediaFile> mediaFiles)
    {
      if (playlist == null)
      {
        playlist = CreateNewPlaylist();
      }

      if (playlist == null) return;

      var entries = mediaFiles.Select(f => CreatePlaylistEntry(f, playlist.Uid)).NotNull().ToList();

      if (playlist.AppendToBottom)
      {
        playlist.Entries.AddRange(entries);
        playlistsSynchronizer.AppendTracks(entries);
      }
      else
      {
        playlist.Entries.InsertRange(0, entries);
        playlistsSynchronizer.InsertTracks(entries, 0);
      }

      ResetAndUpdate(playlist);
    }

    /// <summary>
    /// Inserts next to an anchor entry. With no anchor it behaves like AddToPlaylist; an anchor not
    /// in the playlist leaves everything unchanged. Example: entries A, B, C with anchor B and
    /// before false give index 1 + 1 = 2, so new entries land between B and C.
    /// </summary>
    public void InsertIntoPlaylist(UserPlaylist playlist, IEnumerable<MediaFile> mediaFiles, PlaylistEntry anchor, bool before)
    {
      if (playlist == null) return;

      if (anchor == null)
      {
        AddToPlaylist(playlist, mediaFiles);
        return;
      }

      var insertIndex = playlist.Entries.IndexOf(anchor);
      if (insertIndex < 0) return;

      if (!before) insertIndex++;

      var entries = mediaFiles.Select(f => CreatePlaylistEntry(f, playlist.Uid)).NotNull().ToList();

      playlist.Entries.InsertRange(insertIndex, entries);

      playlistsSynchronizer.InsertTracks(entries, insertIndex);

      ResetAndUpdate(playlist);
    }

    /// <summary>
    /// Same search-result handling as the first AddToPlaylist overload, but places the files at the
    /// anchor.
    /// </summary>
    public async void InsertIntoPlaylist(UserPlaylist playlist, IEnumerable<SearchResultData> searchResults, PlaylistEntry anchor, bool before)
    {
      try
      {
        dontAppendnewSearchResults.Add(playlist);

        MoManager moManager = MoManager.Instance;
        MediaFile[] mediaFiles = moManager.AddSearchResults(searchResults, false);

        await moManager.Data.WaitAsync();
        InsertIntoPlaylist(playlist, mediaFiles, anchor, before);
      }
      finally
      {
        dontAppendnewSearchResults.Remove(playlist);
      }
    }

    /// <summary>
    /// Called with newly added files; each playlist flagged AppendNewRecordings receives them
    /// through AddToPlaylist, honouring its AppendToBottom setting.
    /// </summary>
    internal void AddToLinkedPlaylists(IEnumerable<MediaFile> files)
    {
      // alle Playlisten mit AppendNewRecordings
      var playlists = Vm.UserPlaylists.Where(p => p.Playlist.AppendNewRecordings)
        .Select(p => p.Playlist).OfType<UserPlaylist>()
        .ToList();

      // Playlisten-weise prüfen, ob die neuen Medien gerade nur wegen einer Suche dazu hinzugefügt wurden.
      // ... was nicht im Besitz der Playlist gewollt. Daher müssen die entsprechenen Medien entfernt werden.
      foreach (var playlist in playlists)
      {
        // A fresh copy per playlist, since RemoveAll below must not affect the files given to the
        // other playlists.
        var mediaFilesToAdd = files.ToList();

        if (dontAppendnewSearchResults.Contains(playlist))
        {
          mediaFilesToAdd.RemoveAll(f => f.IsSearchResult);
        }

        if (mediaFilesToAdd.Count > 0)
          AddToPlaylist(playlist, mediaFilesToAdd);
      }
    }

    public void RemoveFromPlaylist(UserPlaylist playlist, IEnumerable<MediaTrack> mediaTracks)
    {
      // Only UserMediaTrack items have playlist entries; other track types are ignored.
      RemoveFromPlaylist(playlist, mediaTracks.OfType<UserMediaTrack>().Select(t => t.Entry));
    }

    public void RemoveFromPlaylist(UserPlaylist playlist, IEnumerable<PlaylistEntry> entries)
    {
      if (playlist == null) return;

      // Materialized so the same entries go both to the local list and to the synchronizer.
      var _entries = entries.ToListIfNeeded();

      _entries.ForEach(e => playlist.Entries.Remove(e));

      playlistsSynchronizer.RemoveTracks(_entries);

      ResetAndUpdate(playlist);
    }

    /// <summary>
    /// Recalculates the displayed tracks of this playlist in both views, where the track view is a
    /// TrackRichView_UserList, then repopulates the overview of the current child business logic.
    /// </summary>
    private void ResetAndUpdate(UserPlaylist playlist)
    {
      // the displ. files need to be recalculated
      (Vm.UserPlaylists.FirstOrDefault(p => p.Playlist == playlist)?.Tracks as TrackRichView_UserList)?.Update();
      (MiniPlayerVm.UserPlaylists.FirstOrDefault(p => p.Playlist == playlist)?.Tracks as TrackRichView_UserList)?.Update();

      MusicBusinessLogic.Instance.CurrentChildBusinessLogic.OverviewBusinessLogic.PopulateOverviewData();
    }

    /// <summary>
    /// Sends a naming request through the messenger; the result is whatever the recipient passes to
    /// the callback during Send, and stays null if none does.
    /// </summary>
    private string GetFinalName(NameMessage.Types type, string proposedName)
    {
      string name = null;

      NameMessage message = new NameMessage(type, proposedName, s => name = s);

      Messenger.Default.Send(message);

      return name;
    }

    public void DeletePlaylist(Playlist playlist)
    {
      // The != true comparison covers both a null playlist and one that may not be deleted.
      if (playlist?.CanBeDeleted != true) return;

      Vm.Remove(playlist);

      MiniPlayerVm.Remove(playlist);

      // Smart playlists are only removed from the views; just user playlists exist in the
      // synchronizer.
      if (playlist is UserPlaylist)
      {
        playlistsSynchronizer.Delete(playlist.Uid);
      }
    }

    internal void RenamePlaylist(Playlist playlist)
    {
      if (playlist == null) return;

      string finalName = GetFinalName(NameMessage.Types.Rename, playlist.Name);

      if (string.IsNullOrEmpty(finalName)) return;

      SetPlaylistName(playlist, finalName);
    }

    /// <summary>
    /// No null check here; RenamePlaylist checks before calling, and other callers must pass a
    /// playlist.
    /// </summary>
    internal void SetPlaylistName(Playlist playlist, string newName)
    {
      playlist.Name = newName;
      playlistsSynchronizer.Rename(playlist.Uid, newName);
    }

    internal void ClonePlaylist(PlaylistWrapper wrapper)
    {
      string proposedName = NameHelper.GetProposedName(
        string.Format(GUIUtils.GetStringResource("TabPlaylists_ProposedName_Clone_StringFormat"), wrapper.PlaylistVm.Name),
        Vm.AllPlaylists.Select(p => p.Name), true);

      // Entries are built without a playlist id, and tracks lacking a media file or device MbsId
      // are dropped, so a clone can be shorter than its source.
      var playListEntries = wrapper.PlaylistVm.MediaTracks.Select(t => CreatePlaylistEntry(t.MediaFile?.Entity)).NotNull().ToList();

      var newUUID = playlistsSynchronizer.AddNew(proposedName, playListEntries);

      // The description is read back from the synchronizer so the clone uses the stored data for
      // the new UUID.
      PlaylistDescription newPD = playlistsSynchronizer.GetPlaylist(newUUID);

      AddPlaylist(new UserPlaylist(newPD, playListEntries));
    }

    /// <summary>
    /// Returns null when the file has no device MbsId; callers filter those out with NotNull.
    /// </summary>
    private static PlaylistEntry CreatePlaylistEntry(MediaFile mediaFile, string playlistId = null)
    {
      if (string.IsNullOrEmpty(mediaFile?.Device?.MbsId)) return null;

      var localId = mediaFile.Id;
      // For mobile devices a numeric ClipUid replaces the media file id, e.g. ClipUid "42" gives
      // LocalId 42; a non-numeric ClipUid keeps mediaFile.Id.
      if (mediaFile.Device.Type == DeviceTypes.Mobile && Int32.TryParse(mediaFile.ClipUid, out int id))
      {
        localId = id;
      }
      var pe = new PlaylistEntry()
      {
        DeviceId = mediaFile.Device.MbsId,
        LocalId = localId,
        FileHash = mediaFile.Hash,
        PlaylistId = playlistId
      };

      // Search-result entries also carry the clip uid and a search-result uid.
      if (mediaFile.IsSearchResult)
      {
        pe.MbsId = mediaFile.ClipUid;
        pe.SearchResultId = DuplicatesHelper.GetSearchResultUid(mediaFile);
      }

      return pe;
    }

    /// <summary>
    /// The target index is counted in the tab's user playlist list; e.g. an anchor at index 2 with
    /// before false moves the playlists to index 3. The full reload picks up the order kept by the
    /// synchronizer.
    /// </summary>
    public void MovePlaylists(IEnumerable<UserPlaylist> playlists, UserPlaylist anchor, bool before)
    {
      var targetIndex = Vm.UserPlaylists.FindIndex(p => p.Playlist == anchor);

      if (targetIndex < 0) return;
      if (!before) targetIndex++;

      playlistsSynchronizer.MovePlaylists(playlists.Select(p => p.Uid).ToList(), targetIndex);
      LoadUserLists();
    }

    internal void SelectInMp(PlaylistWrapper wrapper)
    {
      MiniPlayerVm.SetCurrentPlaylist(wrapper.PlaylistVm.Playlist, false);
    }

    /// <summary>
    /// Only raises the flag; the purge of broken entries runs at the next LoadUserLists.
    /// </summary>
    void IPlaylistSynchronizerNotifier.playlistSynchronizerAccountChanged()
    {
      RemoveBrokenEntriesAtNextRefresh = true;
    }

    void IPlaylistSynchronizerNotifier.playlistSynchronizerRefresh()
    {
      LoadUserLists();
    }

    public void SetMpFilter(string filterInfo)
    {
      MiniPlayerVm.Filter.IsVisible = true;
      MiniPlayerVm.Filter.Text = filterInfo;
    }

    /// <summary>
    /// Only files with an IRealFileInfo have a local path to export; with none, nothing is written
    /// and no message appears. M3U and PLS keep only paths whose characters are all at most 255,
    /// while M3U8 keeps all, and the dropped count is reported afterwards.
    /// </summary>
    public void ExportToFile(PlaylistVm playlist, string fullPath)
    {
      var realPaths = playlist.MediaFiles.Select(f => f.Entity.FileInfo).OfType<IRealFileInfo>()
        .Select(f => f.LocalPath).ToList();
      var realPathsAsciiOnly = realPaths.Where(p => p.ToCharArray().All(c => c <= 255)).ToList();

      if (realPaths.Count == 0) return;

      string content;
      bool skipped = false;
      bool failed = false;

      string ext = Path.GetExtension(fullPath).ToUpperInvariant();
      switch (ext)
      {
        case ".M3U":
        {
          content = string.Join(Environment.NewLine, realPathsAsciiOnly);
          skipped = realPathsAsciiOnly.Count < realPaths.Count;
          break;
        }
        case ".M3U8":
        {
          content = string.Join(Environment.NewLine, realPaths);
          break;
        }
        case ".PLS":
        {
          // Example with two kept paths: "[playlist]", "NumberOfEntries=2", "File1=first path",
          // "File2=second path", the numbering starting at 1.
          content = realPathsAsciiOnly.Count <= 0 ? "" :
            $"[playlist]\r\nNumberOfEntries={realPathsAsciiOnly.Count}\r\n{string.Join(Environment.NewLine, realPathsAsciiOnly.Select((p, i) => $"File{i + 1}={p}"))}";
          skipped = realPathsAsciiOnly.Count < realPaths.Count;
          break;
        }
        // Unknown extensions are ignored without writing or showing a message.
        default:
        {
          return;
        }
      }

      // If every path was dropped the content is empty, so no file is written, yet the skipped
      // dialog still reports the count.
      if (!string.IsNullOrEmpty(content))
      {
        try
        {
          File.WriteAllText(fullPath, content);
        }
        catch (Exception ex)
        {
          LogHelper.Error("Export to file failed", ex);
          failed = true;
        }
      }

      if (skipped || failed)
      {
        // A write failure takes precedence and shows an error icon; otherwise an information
        // dialog gives the number of skipped paths.
        ShowTaskDialog(GUIUtils.GetStringResource("TabPlaylists_Export_Title"),
          failed ? GUIUtils.GetStringResource("TabPlaylists_Export_Message_Failed") // failed to write
          : string.Format(GUIUtils.GetStringResource("TabPlaylists_Export_Message_UnicodeSkipped_StringFormat"),
            realPaths.Count - realPathsAsciiOnly.Count), // unicode skipped
          failed);
      }
    }

    /// <summary>
    /// Reads an M3U, M3U8 or PLS file, resolves its paths against the file's folder, keeps existing
    /// files and builds a playlist named after the file on a background task.
    /// </summary>
    public void ImportFile(string fullPath)
    {
      if (string.IsNullOrEmpty(fullPath) || !File.Exists(fullPath)) return;

      string[] contents;
      try
      {
        contents = File.ReadAllLines(fullPath);
      }
      catch (Exception ex)
      {
        LogHelper.Error("Import file '" + fullPath + "' failed", ex);
        return;
      }

      string playlistName = Path.GetFileNameWithoutExtension(fullPath);
      string[] allFilePaths;
      string ext = Path.GetExtension(fullPath).ToUpperInvariant();
      switch (ext)
      {
        case ".M3U":
        case ".M3U8":
        {
          // Lines starting with # hold comments or directives, not paths.
          allFilePaths = contents.Where(l => !l.StartsWith("#")).NotNullOrEmpty().ToArray();
          break;
        }
        case ".PLS":
        {
          // Matches lines like "file3=song.mp3" case-insensitively and takes everything after the
          // equals sign, here "song.mp3".
          var regex = new Regex(@"^File\d+=(.*)$", RegexOptions.Compiled | RegexOptions.IgnoreCase);
          allFilePaths = contents.Where(l => regex.IsMatch(l)).Select(l => regex.Match(l).Groups[1].Value).NotNullOrEmpty().ToArray();
          break;
        }
        default:
        {
          return;
        }
      }

      string dir = Path.GetDirectoryName(fullPath);
      allFilePaths = allFilePaths.Select(p => GetPath(p, dir)).ToArray();
      // Paths that do not exist are dropped; if none remain, an information dialog is shown and no
      // playlist is created.
      allFilePaths = allFilePaths.Where(File.Exists).ToArray();

      if (allFilePaths.Length == 0)
      {
        ShowTaskDialog(GUIUtils.GetStringResource("TabPlaylists_Import_Title"), GUIUtils.GetStringResource("TabPlaylists_Import_Message_Empty"), false);
        return;
      }

      Task.Run(() => OnCreatePlaylist(playlistName, allFilePaths));
    }

    /// <summary>
    /// A path containing a colon is taken as absolute; otherwise it is combined with the playlist's
    /// folder, e.g. music\a.mp3 resolves inside that folder. On an exception the path is returned
    /// unchanged and left to the existence check.
    /// </summary>
    private static string GetPath(string path, string directory)
    {
      try
      {
        return path.Contains(":") ? Path.GetFullPath(path) : Path.GetFullPath(Path.Combine(directory, path));
      }
      catch (Exception) // [PathTooLongException, NotSupportedException]
      {
        return path;
      }
    }

    /// <summary>
    /// Runs off the UI thread. Known files are matched case-insensitively by local path; unknown
    /// ones are scanned with the primary device's scanner and added only when CopyFile returns
    /// true. After waiting on the data, the playlist is created on the UI thread with a unique name
    /// proposed from the file name.
    /// </summary>
    private void OnCreatePlaylist(string playlistName, string[] allFilePaths)
    {
      var mediaFiles = new List<MediaFile>();
      var moManager = MoManager.Instance;
      var rmos = moManager.Data.RealMediaFiles.ToList();
      var deviceScanner = moManager.ScanningManager.GetDeviceScanner(moManager.DeviceManager.PrimaryDevice) as DeviceScanner;

      foreach (var path in allFilePaths)
      {
        MediaFile file = rmos.FirstOrDefault(f => string.Equals((f.FileInfo as IRealFileInfo)?.LocalPath, path, StringComparison.OrdinalIgnoreCase));

        if (file != null)
        {
          mediaFiles.Add(file);
        }
        else
        {
          if (deviceScanner?.ScanFile(path, RootDirectory.Types.Music) is MediaFile newFile
            && moManager.ReorganizeManager.CopyFile(newFile, path) == true)
          {
            mediaFiles.Add(newFile);
            moManager.AddFiles(newFile);
          }
        }
      }

      moManager.Data.Wait();

      UIDispatcher.BeginInvoke(new Action(() =>
      {
        var newPlaylist = CreateNewPlaylist(NameHelper.GetProposedName(playlistName, Vm.AllPlaylists.Select(p => p.Name), true));
        AddToPlaylist(newPlaylist, mediaFiles);
      }));
    }

    private static void ShowTaskDialog(string title, string content, bool error)
    {
      var options = new TaskDialogOptions
      {
        Title = title,
        Content = content,
        CommonButtons = TaskDialogCommonButtons.OK,
        MainIcon = error ? TaskDialogIcon.Error : TaskDialogIcon.Information,
      };
      TaskDialog.Show(options);
    }
  }
}
