/*
 * Plays media files chosen in the UI through the shared live player. CustomLivePlayer accepts a
 * file or a single-file display entry and picks a player by the file's device: local, removable
 * and offline device types play by path or by stream through DevicePlayer, while the
 * search-results device replays a stored search result through the search plugin that produced it.
 * Device types without a player make play return false.
 */
using System;
using System.IO;
using GlobalPlayer;
using jData.media;
using ManagedInterfaces;
using MediaManager.IO;
using MediaManager.ItemDisplay;
using MediaManager.Model;
using MediaManager.Xml;
using BelsaTra.Utils;
using SearchMusic;
using Wishlist;

namespace MediaManager.Player
{
  public class CustomLivePlayer : ICustomLivePlayer
  {
    public static CustomLivePlayer Instance { get; } = new CustomLivePlayer();

    public bool PlayItem(object item)
    {
      if (item is MediaFile file)
        return PlayFile(file);

      // Group entries are not played, and any other object type returns false.
      if (item is MediaFileItemDisplayData itemDisplay  &&  !itemDisplay.IsGroup)
        return PlayFile(itemDisplay.MediaFileVm.Entity);

      return false;
    }

    public bool PlayFile(MediaFile file)
    {
      if (file == null) return false;
      
      return GetDevicePlayer(file.Device)?.Play(file) ?? false;
    }

    private IDevicePlayer GetDevicePlayer(Device device)
    {
      switch (device.Type)
      {
        case DeviceTypes.Fix:
        case DeviceTypes.Removable:
        case DeviceTypes.Usb:
        case DeviceTypes.OfflineCd:
        case DeviceTypes.OfflineDvd:
        case DeviceTypes.WMP:
        case DeviceTypes.iPods:
        case DeviceTypes.iPhone:
        case DeviceTypes.OfflineCustom:
        case DeviceTypes.Charger:
          return new DevicePlayer();

        // Of the MTP devices only the search results device has a player; other MTP devices, like
        // unlisted types, get null.
        case DeviceTypes.Mtp when device is Mbs.SearchResultsDevice:
          return new SearchResultsPlayer();
      }

      return null;
    }
  }

  
  internal class DevicePlayer : IDevicePlayer
  {
    public bool Play(MediaFile file)
    {
      // Files with a local path play only if their device is online and the file exists; other
      // files are streamed through their downloader.
      if (file.FileInfo is IRealFileInfo realFileInfo)
        return file.Device.IsOnline  &&  File.Exists(realFileInfo.LocalPath)  &&  TormeraPlayerHelper.PlayFile(realFileInfo.LocalPath);

      return TormeraPlayerHelper.PlayFile(file.GetDownloader());
    }
  }


  static class TormeraPlayerHelper
  {
    public static bool PlayFile(string filePath)
    {
      return PlayList.LivePlayerInstance.PlayFile(filePath);
    }

    public static bool PlaySearchResult(MediaFile searchResult)
    {
      var searchResultData = CreateSearchResultData(searchResult);
      return searchResultData != null  &&  ((SearchMusicBusinessLogic)WishesAndSearchBusinessLogicBase.Instance).playSearchResult(searchResultData);
    }

    public static bool PlayFile(IMoFileSynchronizer moFileDownloader)
    {
      return PlayList.LivePlayerInstance.PlayStream(moFileDownloader);
    }

    /// <summary>
    /// Rebuilds search data from the file's stored result XML and plugin name; with no matching
    /// plugin it returns null, which makes PlaySearchResult return false. Duration is cut to whole
    /// seconds, e.g. 205.7 s gives 205, and a track number of 0 or less becomes an empty string.
    /// </summary>
    private static SearchResultData CreateSearchResultData(MediaFile searchResult)
    {
      var found = searchResult.MusicSearch;
      var searchResultXml = XmlSerializerHelper.DeserializeFromText<XmlSearchResult>(found.ResultXml);
      var plugin = ((SearchMusicBusinessLogic)WishesAndSearchBusinessLogicBase.Instance).PluginsStore.FindSearchPluginByName(found.PluginName);

      if (plugin == null)
        return null;

      var result = new TrackSearchResult
      {
        artist = searchResult.Artist,
        title = searchResult.Title,
        duration = (int)searchResult.Duration.TotalSeconds,
        resolvingInformation = searchResultXml.ResolvingInformation,
        source = plugin.Name
      };

      return new SearchResultData(result, null, plugin)
      {
        Album = searchResult.Album,
        Year = searchResult.Year,
        TrackNumber = searchResult.TrackNumber > 0 ? searchResult.TrackNumber.ToString() : "",
        IsVideo = searchResult.IsVideo,
        Bitrate = searchResult.Bitrate
      };
    }
  }


  internal class SearchResultsPlayer : IDevicePlayer
  {
    public bool Play(MediaFile searchResult)
    {
      return TormeraPlayerHelper.PlaySearchResult(searchResult);
    }
  }
}
