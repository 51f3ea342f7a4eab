/*
 * Migrates a device list left by a previous installation into the current local device file. The
 * public entry wraps the work so a failure is only logged; the worker reads the old XML, rewrites
 * legacy naming-rule identifiers into path-pattern text, normalizes folders for portable device
 * types, saves the result, then backs up and deletes the old file and removes its folder once
 * empty. Nothing happens when the old file is absent, so a repeat call after a successful import
 * does nothing.
 */
namespace MediaManager
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;

    using Config;

    using DeviceConfig;

    using Model;

    using BelsaTra.Utils;

    using Xml;

    /// <summary>
    /// Helper class for importing data from the previous version.
    /// </summary>
    [ExcludeFromCodeCoverage]
    internal static class OldDataImportHelper
    {
        /// <summary>
        /// Imports the devices of the previous version.
        /// </summary>
        public static void ImportOldDevices()
        {
            // An exception stops the import at the failing step; the old file is deleted only near
            // the end, so a failed run leaves it in place for the next call.
            try
            {
                OnImportOldDevices();
            }
            catch (Exception ex)
            {
                LogHelper.Error("Cannot import old devices.xml", ex);
            }
        }

        private static void OnImportOldDevices()
        {
            var prevVersionDevices = new FileInfo(Path.Combine(MoSettings.Instance.AppDataFolder, @"PreviousVersionData", "devices.xml"));
            if (!prevVersionDevices.Exists)
            {
                return;
            }

            LogHelper.Logger.Info($"Importing devices from previous version '{prevVersionDevices}'");
            var deviceRecords = XmlSerializerHelper.Deserialize<XmlDevicesCollection>(prevVersionDevices.FullName);
            foreach (var record in deviceRecords.Devices)
            {
                // PC records get a fixed id and name, overriding whatever the old file stored.
                if (record.Type == DeviceTypes.PC)
                {
                    record.DeviceId = record.DeviceName = "PC";
                }

                // Simple rules and every advanced rule go through the same mapping, which returns
                // unknown names unchanged.
                record.MusicSimpleRuleName = ImportOldRuleName(record.MusicSimpleRuleName);
                record.MoviesSimpleRuleName = ImportOldRuleName(record.MoviesSimpleRuleName);

                foreach (var advancedRule in record.AdvancedRules)
                {
                    advancedRule.Rule = ImportOldRuleName(advancedRule.Rule);
                }

                // Only these portable device types get a network host prefix and edge separators
                // stripped from their folders; other types keep their paths as stored.
                switch (record.Type)
                {
                    case DeviceTypes.PocketPC:
                    case DeviceTypes.SymbianDevice:
                    case DeviceTypes.MpPlayer:
                    case DeviceTypes.AndroidDevice:
                    case DeviceTypes.WindowsPhone:
                        record.MusicBaseFolder = AdjustPath(record.MusicBaseFolder);
                        record.MoviesBaseFolder = AdjustPath(record.MoviesBaseFolder);

                        foreach (var otherInputFolder in record.OtherInputFolders)
                        {
                            otherInputFolder.Path = AdjustPath(otherInputFolder.Path);
                        }
                        break;
                }

                // A record left with an empty name falls back to its id; PC records already have
                // both set above.
                if (string.IsNullOrEmpty(record.DeviceName))
                {
                    record.DeviceName = record.DeviceId;
                }
            }

            XmlSerializerHelper.Serialize(DeviceManager.LocalDevicesXmlFile, deviceRecords);

            // Create backup and remove old data
            prevVersionDevices.CopyTo(Path.Combine(MoSettings.Instance.AppDataFolder, "backup", $"devices_{DateTime.Now:yyyyMMdd HHmmss}.xml"));
            prevVersionDevices.Delete();
            // The folder is removed only if no files remain after deleting devices.xml; GetFiles
            // does not count subfolders, and Directory.Delete fails on a folder that still holds
            // any, which the outer catch would log.
            if (prevVersionDevices.Directory.GetFiles().Length == 0)
            {
                prevVersionDevices.Directory.Delete();
            }
        }

        /// <summary>
        /// Maps old identifiers, either colon-wrapped rule keys or underscore-prefixed file
        /// patterns, to readable patterns in which a backslash marks a folder level. Several old
        /// names share a result; four become Artist - Title. Anything unlisted, null included,
        /// falls to default, is logged and kept as is.
        /// </summary>
        private static string ImportOldRuleName(string ruleName)
        {
            switch (ruleName)
            {
                case ":ArtistTrackRule:":
                    return "Artist - Title";
                case ":TormeraArtistTrackRule:":
                    return "Artist - Title";
                case ":ArtistArtistTrackRule:":
                    return @"Artist\Artist - Title";
                case ":TrackRule:":
                    return "Title";
                case ":TvEpisodeRule:":
                    return "Series (s_no x e_no) - Title";
                case ":StationRectimeRule:":
                    return "Station - Rectime";
                case ":PodcastEpisodeRule:":
                    return "Podcast - Episode";
                case ":AuthorTitleRule:":
                    return "Author - Title";

                case "_album_artist - track.ext":
                    return @"Album\Artist - Title";
                case "_artist - album - nr track.ext":
                    return "Artist - Album - nr Title";
                case "_artist - album - track.ext":
                    return "Artist - Album - Title";
                case "_artist - album_nr artist - track.ext":
                    return @"Artist - Album\nr Artist - Title";
                case "_artist - album_nr track.ext":
                    return @"Artist - Album\nr Title";
                case "_artist - name - date time.ext":
                    return "Artist - Title - Date Time";
                case "_artist - track.ext":
                    return "Artist - Title";
                case "_artist_album_artist - track.ext":
                    return @"Artist\Album\Artist - Title";
                case "_artist_album_nr artist - track.ext":
                    return @"Artist\Album\nr Artist - Title";
                case "_artist_album_nr track.ext":
                    return @"Artist\Album\nr Title";
                case "_artist_artist - track.ext":
                    return @"Artist\Artist - Title";
                case "_artist_year_artist - track.ext":
                    return @"Artist\Year\Artist - Title";
                case "_tormera_artist - track.ext":
                    return "Artist - Title";
                case "_date time artist - track.ext":
                    return "Date Time Artist - Title";
                case "_date_time - endtime.ext":
                    return @"Date\Time - EndTime";
                case "_date_time artist - track.ext":
                    return @"Date\Time Artist - Title";
                case "_genre_artist - track.ext":
                    return @"Genre\Artist - Title";
                case "_genre_artist_album_nr track.ext":
                    return @"Genre\Artist\Album\nr Title";
                case "_genre_year_artist - track.ext":
                    return @"Genre\Year\Artist - Title";
                case "_station_artist - track.ext":
                    return @"Station\Artist - Title";
                case "_station_track.ext":
                    return @"Station\Title";

                default:
                    LogHelper.Logger.Info("Cannot import old rule '" + ruleName + "'");
                    return ruleName;
            }
        }

        /// <summary>
        /// For \\host\share\Music, the first backslash in host\share\Music is at index 4, so index
        /// becomes 6 and the result is share\Music; with no further backslash, as in \\host, index
        /// becomes 1 and the result is host.
        /// </summary>
        private static string AdjustPath(string path)
        {
            if (path.StartsWith(@"\\"))
            {
                var index = path.Substring(2).IndexOf('\\') + 2;
                path = path.Substring(index).Trim('\\');
            }

            // On Windows the separator is a backslash, so this also strips leading and trailing
            // separators from local paths; Music\ becomes Music.
            return path.Trim(Path.DirectorySeparatorChar);
        }
    }
}
