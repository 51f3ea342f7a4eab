using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using TormeraComponents.TormeraAccess;
using MediaManager.Config;
using MediaManager.Model;
using BelsaTra.Utils;

namespace MediaManager.TabPlaylists {

  /// <summary>
  /// Keeps the user playlists, each a description and its ordered entries, in Playlists.xml in
  /// the module's data folder. Every change is written at once. An entry belongs to the playlist
  /// named by its PlaylistId.
  /// </summary>
  public class PlaylistsSynchronizer {

    #region Stored data
    [XmlRoot("Playlists")]
    public class StoredPlaylists {
      [XmlElement("Playlist")]
      public List<StoredPlaylist> Playlists { get; set; } = new List<StoredPlaylist>();
    }

    public class StoredPlaylist {
      public PlaylistDescription Description { get; set; }

      public List<PlaylistEntry> Entries { get; set; } = new List<PlaylistEntry>();
    }
    #endregion

    readonly object syncRoot = new object();
    StoredPlaylists data = new StoredPlaylists();
    IPlaylistSynchronizerNotifier notifier;

    internal static string FilePath => Path.Combine(MoSettings.Instance.AppDataFolder, "Playlists.xml");

    #region Initialize
    /// <summary>
    /// Loads the stored playlists. After a change of the user's account the notifier is told, and
    /// asked to rebuild its views once the playlists were loaded again.
    /// </summary>
    public void Initialize(IPlaylistSynchronizerNotifier notifier) {
      this.notifier = notifier;
      Load();

      TormeraLoginManager.Instance.TormeraAccountChanged += keepSyncData => {
        this.notifier?.playlistSynchronizerAccountChanged();
        Load();
        this.notifier?.playlistSynchronizerRefresh();
      };
    }
    #endregion

    #region Read
    /// <summary>
    /// The descriptions in the stored order. They are the stored objects, so SaveChanges writes
    /// changes made to them.
    /// </summary>
    public List<PlaylistDescription> GetPlaylists() {
      lock (syncRoot)
        return data.Playlists.Select(p => p.Description).ToList();
    }

    public PlaylistDescription GetPlaylist(string uuid) {
      lock (syncRoot)
        return Find(uuid)?.Description;
    }

    /// <summary>
    /// A copy of the playlist's entries; empty for an unknown playlist.
    /// </summary>
    public List<PlaylistEntry> GetTrackList(string uuid) {
      lock (syncRoot)
        return Find(uuid)?.Entries.ToList() ?? new List<PlaylistEntry>();
    }
    #endregion

    #region Playlists
    /// <summary>
    /// Stores a new playlist at the end and returns its new uuid. The entries are assigned to it.
    /// </summary>
    public string AddNew(string name, List<PlaylistEntry> entries) {
      var uuid = Guid.NewGuid().ToString();
      var description = new PlaylistDescription() { Name = name };
      description.SetUUID(uuid);

      var list = (entries ?? new List<PlaylistEntry>()).NotNull().ToList();
      list.ForEach(e => e.PlaylistId = uuid);

      lock (syncRoot) {
        data.Playlists.Add(new StoredPlaylist() { Description = description, Entries = list });
        Save();
      }
      return uuid;
    }

    public void Delete(string uuid) {
      lock (syncRoot) {
        if (data.Playlists.RemoveAll(p => p.Description.GetUUID() == uuid) > 0)
          Save();
      }
    }

    public void Rename(string uuid, string name) {
      lock (syncRoot) {
        var playlist = Find(uuid);
        if (playlist == null)
          return;

        playlist.Description.Name = name;
        Save();
      }
    }

    /// <summary>
    /// Takes over the name and view settings of the description; an unknown playlist is ignored.
    /// </summary>
    public void SaveChanges(PlaylistDescription description) {
      if (description == null)
        return;

      lock (syncRoot) {
        var playlist = Find(description.GetUUID());
        if (playlist == null)
          return;

        if (playlist.Description != description) {
          playlist.Description.Name = description.Name;
          playlist.Description.SortBy = description.SortBy;
          playlist.Description.GroupBy = description.GroupBy;
        }
        Save();
      }
    }

    /// <summary>
    /// Moves the playlists, in their stored order, so that they stand at targetIndex of the
    /// current order; the index counts the moved playlists too. For example moving B to index 3
    /// in A B C D gives A C B D.
    /// </summary>
    public void MovePlaylists(List<string> uuids, int targetIndex) {
      lock (syncRoot) {
        var all = data.Playlists;
        var moved = all.Where(p => uuids.Contains(p.Description.GetUUID())).ToList();
        if (moved.Count == 0)
          return;

        // Moved playlists before the target no longer take a place in front of it.
        var index = Math.Max(0, Math.Min(targetIndex, all.Count));
        index -= all.Take(index).Count(p => moved.Contains(p));

        all.RemoveAll(p => moved.Contains(p));
        all.InsertRange(Math.Min(index, all.Count), moved);
        Save();
      }
    }
    #endregion

    #region Entries
    /// <summary>
    /// Adds the entries at the end of their playlists.
    /// </summary>
    public void AppendTracks(IEnumerable<PlaylistEntry> entries) {
      lock (syncRoot) {
        foreach (var group in entries.NotNull().GroupBy(e => e.PlaylistId))
          Find(group.Key)?.Entries.AddRange(group);
        Save();
      }
    }

    /// <summary>
    /// Inserts the entries at the index of their playlists; an index past the end appends.
    /// </summary>
    public void InsertTracks(IEnumerable<PlaylistEntry> entries, int index) {
      lock (syncRoot) {
        foreach (var group in entries.NotNull().GroupBy(e => e.PlaylistId)) {
          var playlist = Find(group.Key);
          if (playlist != null)
            playlist.Entries.InsertRange(Math.Max(0, Math.Min(index, playlist.Entries.Count)), group);
        }
        Save();
      }
    }

    /// <summary>
    /// Removes the entries from their playlists, or from every playlist when an entry has no
    /// known playlist.
    /// </summary>
    public void RemoveTracks(IEnumerable<PlaylistEntry> entries) {
      lock (syncRoot) {
        foreach (var entry in entries.NotNull()) {
          var playlist = Find(entry.PlaylistId);
          if (playlist != null)
            playlist.Entries.Remove(entry);
          else
            data.Playlists.ForEach(p => p.Entries.Remove(entry));
        }
        Save();
      }
    }
    #endregion

    #region File
    StoredPlaylist Find(string uuid) {
      return uuid == null ? null : data.Playlists.FirstOrDefault(p => p.Description?.GetUUID() == uuid);
    }

    /// <summary>
    /// A missing or unreadable file gives no playlists. Playlists without a description are
    /// dropped; every entry is assigned to the playlist it is stored in.
    /// </summary>
    void Load() {
      StoredPlaylists loaded = null;
      try {
        if (File.Exists(FilePath))
          loaded = XmlSerializerHelper.Deserialize<StoredPlaylists>(FilePath);
      }
      catch (Exception e) {
        MoManager.Logger.Error("Cannot read the playlists from " + FilePath, e);
      }

      loaded = loaded ?? new StoredPlaylists();
      loaded.Playlists.RemoveAll(p => p?.Description?.GetUUID() == null);
      foreach (var playlist in loaded.Playlists) {
        playlist.Entries = (playlist.Entries ?? new List<PlaylistEntry>()).NotNull().ToList();
        playlist.Entries.ForEach(e => e.PlaylistId = playlist.Description.GetUUID());
      }

      lock (syncRoot)
        data = loaded;
    }

    void Save() {
      try {
        XmlSerializerHelper.Serialize(FilePath, data);
      }
      catch (Exception e) {
        MoManager.Logger.Error("Cannot save the playlists to " + FilePath, e);
      }
    }
    #endregion
  }
}
