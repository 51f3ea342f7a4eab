/*
 * Converts between Audials component item records and the MediaFile model in both directions.
 * UpdateMediaFile first classifies an item through GetMediaFileType, because the resulting media
 * type decides how tag fields are mapped and which flags are set. It then copies tag, ripping,
 * conversion, search and video data onto an existing MediaFile. GetOrCreateMediaFile turns a
 * search hit into a MediaFile: it reuses a file already in the music collection or the
 * search-results collection, and otherwise builds one whose path combines the plugin name with an
 * MD5 from GetHash. CreateSearchResult and CreateDownloadingSearchLinkData rebuild search and
 * download records from the result XML stored on such a file.
 */
using System;
using System.IO;
using System.Linq;
using AudialsComponents;
using ManagedInterfaces;
using MediaManager.Model;
using MediaManager.Xml;
using BelsaTra.Utils;
using jData.media;
using SearchMusic;
using Wishlist;

namespace MediaManager.Utils
{
    internal static class AudialsItemDataHelper
    {
        /// <summary>
        /// Order matters here. MediaType is set first because isAudioBook and the flags are derived
        /// from it. Several later steps deliberately override earlier ones: a series name replaces
        /// both artist fields, an episode fills an empty pure title, the tag URL fills an empty
        /// source URL, and a movie description replaces the lyrics.
        /// </summary>
        public static void UpdateMediaFile(this AudialsItems.AudialsItemData itemData, MediaFile mediaFile)
        {
            var convData = itemData.converterData;

            mediaFile.MediaType = GetMediaFileType(itemData);
            // For audiobooks, the genre tag supplies both artist fields and the genre itself is
            // cleared.
            var isAudioBook = mediaFile.MediaType == MediaTypes.AudioBook || mediaFile.MediaType == MediaTypes.AudioBookRecording;
            mediaFile.SourceType = itemData.sourceType;

            var fileTags = itemData.fileTagsData;
            mediaFile.Artist = isAudioBook ? fileTags.genre : fileTags.artist;
            mediaFile.AlbumArtist = isAudioBook ? fileTags.genre : fileTags.albumArtist;
            mediaFile.SetTitle(fileTags.FILETAGSDATA_pureTitle, fileTags.FILETAGSDATA_titleSuffix);
            mediaFile.Genre = isAudioBook ? string.Empty : fileTags.genre;
            mediaFile.Album = fileTags.album;
            mediaFile.TrackNumber = fileTags.trackNumber;
            mediaFile.Year = fileTags.year;

            // The added time is recovered from the item's Audials ID rather than read from a
            // stored date.
            mediaFile.AddedTime = AudialsIdGenerator.ParseAudialsId(itemData.audialsID);

            // Flags are recomputed from the media type just assigned, passing the current flags
            // in.
            mediaFile.Flags = MediaTypesExtension.GetFlags(mediaFile.MediaType, mediaFile.Flags);

            mediaFile.IsReviewed = itemData.isReviewed;
            mediaFile.Duration = TimeSpan.FromMilliseconds(fileTags.duration);
            mediaFile.AddPictureName(Path.GetFileName(fileTags.pictureFilePath));
            mediaFile.AddPictureName(fileTags.pictureUrl);
            mediaFile.Lyrics = fileTags.lyrics;
            mediaFile.AutoloadResultRating = itemData.autoloadResultRating;

            var rippedData = itemData.rippedFileData;
            // Ripped items are named after their station; all other items use their own source
            // name.
            mediaFile.SourceName = itemData.isRippedItem() ? rippedData.stationName : itemData.sourceName;
            mediaFile.SourceUrl = itemData.sourceUrl;

            var autorip = mediaFile.Autorip;
            autorip.StreamUid = rippedData.streamUId;
            autorip.StationName = rippedData.stationName;
            autorip.BeginFading = rippedData.beginFading;
            autorip.EndFading = rippedData.endFading;
            autorip.UiBeginMissingMillisec = rippedData.beginMissingMiliSec;
            autorip.UiEndMissingMillisec = rippedData.endMissingMiliSec;
            autorip.CutQuality = rippedData.trackCutQuality;
            // This provisional false is reassigned further down from the capture data, before
            // IsDuplicateVisible reads it.
            autorip.IsLongStream = false;
            autorip.IsJingle = itemData.isJingle;
            autorip.RecStartTimeUnix = rippedData.recStartTime.DateTimeToUnixTime();
            autorip.RecEndTimeUnix = rippedData.recEndTime.DateTimeToUnixTime();

            var convert = mediaFile.Convert;
            var convQuality = convert.ConvertQuality;
            convert.ProfileName = convData.profileName;
            convQuality.IsAutomatic = convData.automaticQuality;
            convQuality.IsHalveSizeUsed = convData.halveSizeUsed;
            convQuality.EstimatedDropped = convData.droppedFrames;
            convQuality.Corrected = convData.correctedFrames;
            convQuality.Delivered = convData.deliveredFrames;
            // The raw converter integers are cast straight to the enums without a range check.
            convQuality.RecordingMethod = (ERecordingMethod) convData.recordingMethod;
            convert.ConversionQualityPercent = convData.conversionQualityPercent;
            convert.ConversionResult = (EConversionResults) convData.conversionResult;
            // The capture error array is read at indexes 0 to 3, so it must hold at least four
            // entries or an IndexOutOfRangeException is thrown.
            convQuality.CaptureErrorPass1 = convData.captureErrors[0];
            convQuality.CaptureErrorPass2 = convData.captureErrors[1];
            convQuality.CaptureErrorPass3 = convData.captureErrors[2];
            convQuality.CaptureErrorPass4 = convData.captureErrors[3];
            convert.IsInplaceConversion = convData.useCustomOutputFolder;

            var origData = itemData.originalFileData;
            convert.SourcePath = origData.filePath;
            convert.OriginalFileHasVideo = origData.hasVideo;
            convert.OriginalFilesIsProtected = origData.isProtected;

            var musicSearch = mediaFile.MusicSearch;
            var searchData = itemData.searchData;
            musicSearch.IsSubjectToCopyright = searchData.isSubjectToCopyrigth;
            musicSearch.IsCriticalCopyright = searchData.isCriticalCopyright;
            mediaFile.ClipUid = searchData.clipUID;
            musicSearch.ResultXml = searchData.resultXML;
            musicSearch.SearchRating = searchData.searchRating;
            // Search results are treated as audio exactly when the item has no video.
            musicSearch.InterpretAsAudio = !itemData.hasVideo;

            autorip.IsLongStream = itemData.captureData.isStreamRecordingContinuous;

            var video = mediaFile.Video;
            video.IsTaggingRequired = itemData.TaggingRequired;
            video.BrowserTitle = itemData.browserTitle;
            EMovieNameQualityType type;
            // If movieNameQuality is null or does not parse as an enum name, MovieNameQuality
            // keeps its previous value.
            if (Enum.TryParse(itemData.movieNameQuality, out type))
                video.MovieNameQuality = type;

            // A non-empty series name overrides both artist fields, including the audiobook values
            // assigned above.
            if (!string.IsNullOrEmpty(fileTags.serie))
                mediaFile.Artist = mediaFile.AlbumArtist = fileTags.serie;
            video.TvSeasonNumber = fileTags.seasonNr;
            //if the pure title is empty, the episode can be used as identifier
            if (!string.IsNullOrEmpty(fileTags.episode) && string.IsNullOrEmpty(mediaFile.PureTitle))
                mediaFile.PureTitle = fileTags.episode;
            video.TvEpisodeNumber = fileTags.episodeNr;
            video.TvNetworkName = fileTags.tvNetworkName;
            // The tag's URL is only a fallback when the item itself gave no source URL.
            if (string.IsNullOrEmpty(mediaFile.SourceUrl))
                mediaFile.SourceUrl = fileTags.sourceUrl;
            video.Directors = fileTags.directors;
            video.Producers = fileTags.producers;
            video.Actors = fileTags.actors;
            video.Writers = fileTags.writers;
            video.ProductionCompany = fileTags.productionCompany;
            // A non-empty movie description replaces whatever lyrics were copied earlier.
            if (!string.IsNullOrEmpty(fileTags.movieDescription))
                mediaFile.Lyrics = fileTags.movieDescription;
            if (!string.IsNullOrEmpty(fileTags.movieDescription))
                mediaFile.Lyrics = fileTags.movieDescription;
            video.Subtitles = fileTags.subtitles;

            // Skipped fragments are stored as serialized XML text only when the list has entries;
            // a null or empty list stores null.
            video.VideoIntervals = itemData.fileTagsData.fragmentsToSkip?.Count > 0
                                       ? XmlSerializerHelper.SerializeAsText(itemData.fileTagsData.fragmentsToSkip)
                                       : null;

            // Wish items never show duplicates. A ripped item shows them only if it came from
            // history or is a long stream, and any non-ripped, non-wish item always does. For
            // example, a fresh non-continuous rip gives false.
            mediaFile.IsDuplicateVisible = !itemData.isWishItem() &&
                                           (!itemData.isRippedItem() || itemData.isRippedFileFromHistory ||
                                            autorip.IsLongStream);
        }

        /// <summary>
        /// Classification is driven by the source type. Most cases choose between a video and an
        /// audio type on hasVideo. WMA, WAV and autoripper items check the audiobook flag first. A
        /// continuous autoripper recording becomes Stream. Movie imports convert the tag's movie
        /// type through CastTo, given VideoWmv. Unlisted source types use the music video/MP3 pair.
        /// </summary>
        private static MediaTypes GetMediaFileType(AudialsItems.AudialsItemData itemData)
        {
            switch (itemData.sourceType)
            {
                case AudialsItems.SourceType.Playlist:
                    return itemData.hasVideo ? MediaTypes.Playlist : MediaTypes.PlaylistAudio;
                case AudialsItems.SourceType.WmaFile:
                case AudialsItems.SourceType.WavFile:
                    if (itemData.converterData.isAudioBook)
                        return MediaTypes.AudioBookRecording;
                    return itemData.hasVideo ? MediaTypes.VideoWmv : MediaTypes.MusicMp3Cbr;
                case AudialsItems.SourceType.VideoDownload:
                case AudialsItems.SourceType.CdRipper:
                    return itemData.hasVideo ? MediaTypes.VideoWmv : MediaTypes.MusicMp3Cbr;
                case AudialsItems.SourceType.VideoSearch:
                    return MediaTypes.VideoWmv;
                case AudialsItems.SourceType.Autoripper:
                    if (itemData.converterData.isAudioBook)
                        return MediaTypes.AudioBookRecording;
                    return itemData.captureData.isStreamRecordingContinuous ? MediaTypes.Stream : MediaTypes.MusicMp3Cbr;
                case AudialsItems.SourceType.ExtractVideo:
                    return itemData.hasVideo ? MediaTypes.MusicWmv : MediaTypes.MusicMp3Cbr;
                case AudialsItems.SourceType.Mp3File:
                case AudialsItems.SourceType.CustomRipper:
                case AudialsItems.SourceType.ShoutCastRipper:
                    return itemData.hasVideo ? MediaTypes.MusicWmv : MediaTypes.MusicMp3Cbr;
                case AudialsItems.SourceType.FileImport:
                    return itemData.hasVideo ? MediaTypes.VideoWmv : MediaTypes.MusicMp3Cbr;
                case AudialsItems.SourceType.MoviesImport:
                    return itemData.fileTagsData.movieType.CastTo(MediaTypes.VideoWmv);
                case AudialsItems.SourceType.StreamCaptureAgent:
                    return MediaTypes.SyncSource;
                default:
                    return itemData.hasVideo ? MediaTypes.MusicWmv : MediaTypes.MusicMp3Cbr;
            }
        }

        /// <summary>
        /// Hits from the music collection return the first non-search file whose path matches
        /// case-insensitively, or null when none exists; nothing new is created in that case.
        /// </summary>
        public static MediaFile GetOrCreateMediaFile(SearchResultData searchResultData, bool interpretAsAudio)
        {
            if (searchResultData.IsMusicCollectionSearchResult)
                return
                    MoManager.Instance.Data.GetMediaFiles(
                        f =>
                        !f.IsSearchResult &&
                        string.Equals(f.Path, searchResultData.Path, StringComparison.OrdinalIgnoreCase))
                             .FirstOrDefault();

            SearchPluginInfo plugin = null;
            string uid = null;

            // Only track hits whose source resolves to a known plugin get a uid, and so only those
            // can be found again in the search-results collection.
            var track = searchResultData.ListItemData as TrackSearchResult;
            if (track != null)
            {
                var p = ((SearchMusicBusinessLogic) WishesAndSearchBusinessLogicBase.Instance).PluginsStore.FindSearchPlugin(track.source);
                if (p != null)
                {
                    plugin = p;
                    // ReSharper disable once StringLiteralTypo
                    uid = "\\\\sresult:\\" + p.Name + "::" + GetHash(track.resolvingInformation);
                    var mf = MoManager.Instance.Data.GetFile(MoManager.Instance.MbsOperations.SearchResultsDevice.Collection, uid) as MediaFile;
                    if (mf != null)
                        return mf;
                }
            }

            string title;
            string titleSuffix;
            // When the hit supplies no suffix, GetSuffix derives one from the title and hands back
            // the remaining title through its out argument.
            searchResultData.ComputeTitleParts(out title, out titleSuffix);
            if (string.IsNullOrEmpty(titleSuffix))
                titleSuffix = MediaFileUtils.GetSuffix(title, out title);

            // A hit counts as video only if the music-video feature is allowed; otherwise it
            // becomes an MP3-type, audio-capable file even when the hit has video.
            var isVideo = AudialsKernelBase.FeaturesValidator.isFeatureAllowed(EnumAudialsFeatures.filter_music_videos, false) && searchResultData.IsVideo;

            var file = new MediaFile
                           {
                               Collection = MoManager.Instance.MbsOperations.SearchResultsDevice.Collection,
                               Flags = FlagTypes.Search | (isVideo ? FlagTypes.VideoCapable : FlagTypes.AudioCapable),
                               MediaType = isVideo ? MediaTypes.MusicWmv : MediaTypes.MusicMp3Cbr,
                               SourceType = AudialsItems.SourceType.MusicSearch,
                               Genre = searchResultData.Genre,
                               Artist = searchResultData.Artist,
                               AlbumArtist = searchResultData.Artist,
                               PureTitle = title,
                               TitleSuffix = titleSuffix,
                               Album = searchResultData.Album,
                               TrackNumber = GenUtils.ObjectToInt(searchResultData.TrackNumber),
                               Year = searchResultData.Year,
                               Duration =
                                   TimeSpan.FromSeconds(searchResultData.DurationInSeconds),
                               ModifiedTime = DateTime.UtcNow,
                               AddedTime = AudialsIdGenerator.NewDate()
                           };

            // An empty genre is filled with the genre most used for the file's artist.
            if (string.IsNullOrEmpty(file.Genre))
                file.Genre = MoManager.Instance.DataProvider.GetMostUsedGenre(file.ArtistToUse);

            file.AddPictureName(searchResultData.PrimaryPicturePath);

            // Without a plugin, the file gets no path and no result XML. Because the lookup above
            // needs a uid, each later call for such a hit builds a fresh file.
            if (plugin != null)
            {
                file.Path = uid;
                var searchInfo = file.MusicSearch;
                var searchResult = XmlSearchResult.CreateXmlSearchResult(searchResultData);
                searchResult.PluginName = plugin.Name;
                searchResult.PluginId = plugin.PluginId;
                searchResult.IsUserPlugin = plugin.IsUserPlugin ? 1 : 0;
                // This XML, including the plugin details, is what CreateSearchResult and
                // CreateDownloadingSearchLinkData later read back.
                searchInfo.ResultXml = XmlSerializerHelper.SerializeAsText(searchResult);
                searchInfo.InterpretAsAudio = interpretAsAudio;
                searchInfo.PluginName = plugin.Name;
                searchInfo.UniqueIdInSource = searchResult.ResolvingInformation.uniqueIdInSource;

                file.SourceName = plugin.Name;
                file.SourceUrl = searchResult.ResolvingInformation.urlOfSourcePage;
            }

            return file;
        }

        /// <summary>
        /// The identifier falls back from the unique ID in the source, to the URL, to the source
        /// page URL. If all three are empty, an error is logged and the empty string is hashed, so
        /// all such hits share one uid.
        /// </summary>
        private static string GetHash(ResolvingInformation resolvingInformation)
        {
            var uid = resolvingInformation.uniqueIdInSource;
            if (string.IsNullOrEmpty(uid))
                uid = resolvingInformation.url;
            if (string.IsNullOrEmpty(uid))
                uid = resolvingInformation.urlOfSourcePage;
            if (string.IsNullOrEmpty(uid))
                LogHelper.Logger.Error("MbsUtils.GetClipUid -> Not enough info to uniquely identify the clip");
            return (uid ?? "").CalculateMD5Hash();
        }

        /// <summary>
        /// Returns null for files that are not search results. Otherwise it rebuilds the resolving
        /// information from the stored result XML and looks up the plugin by SourceName, which
        /// GetOrCreateMediaFile set to the plugin name.
        /// </summary>
        public static SearchResultData CreateSearchResult(MediaFile file, MediaManager.Model.Device targetDevice)
        {
            if (!file.IsSearchResult) return null;

            var tr = new TrackSearchResult
                         {
                             title = file.Title,
                             artist = file.ArtistToUse,
                             duration = (int) file.Duration.TotalSeconds,
                             source = file.SourceName,
                             resolvingInformation =
                                 XmlSerializerHelper.DeserializeFromText<XmlSearchResult>(file.MusicSearch.ResultXml, false).
                                     ResolvingInformation
                         };
            var album = new SearchTrackData(new Track
                                                {
                                                    artist = file.Artist,
                                                    albumArtist = file.AlbumArtist,
                                                    album = file.Album,
                                                    title = file.PureTitle,
                                                    year = file.Year,
                                                    trackNr = file.TrackNumber > 0 ? file.TrackNumber.ToString() : ""
                                                }, null, false, false, false);
            var searchResult = new SearchResultData(tr, album,
                                                    ((SearchMusicBusinessLogic) WishesAndSearchBusinessLogicBase.Instance).PluginsStore.
                                                                                     FindSearchPlugin(file.SourceName),
                                                    false, false) {IsVideo = file.IsVideo};
            searchResult.DeviceId = targetDevice.Id;
            return searchResult;
        }

        /// <summary>
        /// Uses the file's first picture path, or null if it has none, and always targets the
        /// primary device.
        /// </summary>
        public static DownloadingSearchLinkData CreateDownloadingSearchLinkData(MediaFile file)
        {
            return new DownloadingSearchLinkData(file.MusicSearch.ResultXml, file.PicturePaths.FirstOrDefault(),
                                                 file.MusicSearch.InterpretAsAudio,MoManager.Instance.DeviceManager.PrimaryDevice.Id);
        }
    }
}
