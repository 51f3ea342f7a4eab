/*
 * Converts track records between the server's MediaAPIFullTrackData shape and the local MediaFile
 * model, in both directions. Most fields map one to one. Numbers held as strings are parsed with a
 * fallback of 0, times pass through Unix-time helpers, and enums are cast from ints. The Autorip
 * and MusicSearch parts of a MediaFile are filled or read alongside its top-level fields.
 */
using System;
using TormeraItems;
using jData.media;
using MediaManager.Model;
using MediaManager.Utils;

namespace MediaManager.Mbs
{
	internal static class MbsUtils
	{
		public static MediaFile ConvertToMediaFile(MediaAPIFullTrackData t)
		{
			SourceType st = DataConverter.IntToSourceType(t.recSrcType);

			var mediaFile = new MediaFile
			{
				ClipUid = t.trackId,
				Path = t.path,
				Artist = t.artist,
				Album = t.album,
				Genre = t.genre,
				TrackNumber = GetInt(t.trackNr),
				Year = GetInt(t.year),
				Size = t.fileSize,
				Duration = TimeSpan.FromSeconds(t.duration),
				Flags = (FlagTypes)t.flags,
				Bitrate = t.bitrate,
				Hash = t.hash,
				AddedTime = TormeraIdGenerator.ParseTormeraId(t.tormeraId),
				ModifiedTime = UnixTimeUtils.UnixTimeToDateTime(t.mtime),
				IsReviewed = t.reviewed,
				Lyrics = t.lyrics,
				MediaType = t.mediaFileType.CastTo(MediaTypes.Undefined),
				SourceType = st,
				SourceName = t.sourceName,
				SourceUrl = t.sourcePage,
				SearchLinkId = GetInt(t.searchLinkID),
				AlbumArtist = t.albumArtist,
				PureTitle = t.pureTitle,
				TitleSuffix = t.suffix
			};

			var autorip = mediaFile.Autorip;
			var ms = mediaFile.MusicSearch;

			autorip.CutQuality = t.cutQuality.CastTo((ECutQuality)(-2));
			autorip.UiBeginMissingMillisec = t.beginMissingMs;
			autorip.UiEndMissingMillisec = t.endMissingMs;
			// Stream ids are kept only for radio and stream sources; other sources leave StreamUid
			// as constructed.
			if (st == SourceType.Radio || st == SourceType.Stream)
				autorip.StreamUid = t.streamID;
			autorip.IsLongStream = t.longStream;
			if (st == SourceType.SubjectCdRip || st == SourceType.SubjectDownload)
			{
				ms.IsSubjectToCopyright = t.copyrighted;
				ms.IsCriticalCopyright = t.copyrighted;
			}
			ms.InterpretAsAudio = t.interpretAsAudio;
			ms.ResultXml = t.searchXml;
			ms.PluginName = t.source;
			// A null resolvingInformation gives a null UniqueIdInSource.
			ms.UniqueIdInSource = t.resolvingInformation?.uniqueIdInSource;

			// An empty sourceName falls back to source, the same value stored as PluginName. An
			// empty sourcePage falls back to the resolving URL, which may be null.
			if (string.IsNullOrEmpty(mediaFile.SourceName))
				mediaFile.SourceName = t.source;
			if (string.IsNullOrEmpty(mediaFile.SourceUrl))
				mediaFile.SourceUrl = t.resolvingInformation?.urlOfSourcePage;

			return mediaFile;
		}

		/// <summary>
		/// Reverse of ConvertToMediaFile, though some fields differ: duration is truncated to whole
		/// seconds, and ctime is filled from ModifiedTime as well.
		/// </summary>
		public static MediaAPIFullTrackData ConvertToMediaAPIFullTrackData(MediaFile mediaFile)
		{
			var autorip = mediaFile.Autorip;
			var ms = mediaFile.MusicSearch;

			// trackId comes from the local Id, not ClipUid; IndexUploader may replace it with a
			// temp id. PluginName, UniqueIdInSource and IsCriticalCopyright are not written into
			// the record.
			return new MediaAPIFullTrackData
			{
				trackId = mediaFile.Id.ToString(),
				path = mediaFile.Path,
				artist = mediaFile.Artist,
				title = mediaFile.Title,
				album = mediaFile.Album,
				genre = mediaFile.Genre,
				trackNr = mediaFile.TrackNumber.ToString(),
				year = mediaFile.Year.ToString(),
				fileSize = mediaFile.Size,
				duration = (int)mediaFile.Duration.TotalSeconds,
				flags = (int)mediaFile.MediaType.GetFlags(mediaFile.Flags),
				bitrate = mediaFile.Bitrate,
				ctime = UnixTimeUtils.DateTimeToUnixTime(mediaFile.ModifiedTime),
				hash = mediaFile.Hash,
				tormeraId = mediaFile.TormeraId,
				mtime = UnixTimeUtils.DateTimeToUnixTime(mediaFile.ModifiedTime),
				reviewed = mediaFile.IsReviewed,
				lyrics = mediaFile.Lyrics,
				mediaFileType = (int)mediaFile.MediaType,
				recSrcType = DataConverter.SourceTypeToInt(mediaFile.SourceType),
				sourceName = mediaFile.SourceName,
				sourcePage = mediaFile.SourceUrl,
				cutQuality = (int)autorip.CutQuality,
				beginMissingMs = autorip.UiBeginMissingMillisec,
				endMissingMs = autorip.UiEndMissingMillisec,
				longStream = autorip.IsLongStream,
				streamID = autorip.StreamUid,
				searchLinkID = mediaFile.SearchLinkId.ToString(),
				copyrighted = ms.IsSubjectToCopyright,
				searchXml = ms.ResultXml,
				interpretAsAudio = ms.InterpretAsAudio,
				albumArtist = mediaFile.AlbumArtist,
				pureTitle = mediaFile.PureTitle,
				suffix = mediaFile.TitleSuffix
			};
		}

		private static int GetInt(string text)
		{
			int outValue;
			// Null, empty or non-numeric text, such as "" or "12a", yields 0, and "7" yields 7. A
			// missing year read here is therefore sent back as "0".
			return int.TryParse(text, out outValue) ? outValue : 0;
		}
	}
}
