using System;
using System.IO;
using System.Linq;
using MediaManager.Config;
using MediaManager.Data;
using MediaManager.IO;
using MediaManager.Model;
using MediaManager.Utils;
using TagLib;
using File = TagLib.File;
using Logger = MediaManager.LogHelper;
using Picture = TagLib.Picture;

namespace MediaManager.Tagging
{
	/// <summary>
	/// Reads and writes tags through TagLib#, going through IFileInfo so device and cloud files can
	/// be opened as streams; embedded pictures are stored by content hash in the covers folder.
	/// </summary>
	public class TaglibAnalyzer : ITagsAnalyzer
	{
		public TagsCollection ReadTags(IFileInfo fileInfo)
		{
			TagsCollection mediaFileTags = new TagsCollection();
			// MP4 needs a seekable stream, so for non-seekable sources only the file name is used
			// as title and nothing is read from the file.
			if (!fileInfo.CanSeek && Path.GetExtension(fileInfo.Path).ToUpperInvariant() == ".MP4")
			{
				mediaFileTags.PureTitle = Path.GetFileNameWithoutExtension(fileInfo.Path);
				mediaFileTags.MediaType = TagsCollection.MediaTypes.Video;
				return mediaFileTags;
			}
			using (File file = TagLib.File.Create(new FileAbstraction(fileInfo)))
			{
				readTags(file, mediaFileTags, false);
			}
			return mediaFileTags;
		}

		/// <summary>
		/// With keepExistingTags set, a field is filled only when it is still empty or zero;
		/// otherwise every field is overwritten. Media type, width and height are always
		/// overwritten.
		/// </summary>
		private void readTags(File file, TagsCollection tags, bool keepExistingTags)
		{
			Tag fileTags = file.Tag;
			Properties properties = file.Properties;

			if (!keepExistingTags || string.IsNullOrEmpty(tags.Artist))
			{
				tags.Artist = fileTags.JoinedPerformers;
			}
			if (!keepExistingTags || string.IsNullOrEmpty(tags.AlbumArtist))
			{
				tags.AlbumArtist = fileTags.JoinedAlbumArtists;
			}
			if (!keepExistingTags || string.IsNullOrEmpty(tags.Album))
			{
				tags.Album = fileTags.Album;
			}
			if (!keepExistingTags || string.IsNullOrEmpty(tags.Genre))
			{
				tags.Genre = fileTags.JoinedGenres;
			}
			if (!keepExistingTags || tags.TrackNumber == 0)
			{
				tags.TrackNumber = (int) fileTags.Track;
			}
			if (!keepExistingTags || tags.Year == 0)
			{
				tags.Year = (int) fileTags.Year;
			}
			if (!keepExistingTags || tags.Bitrate == 0)
			{
				tags.Bitrate = properties.AudioBitrate;
			}
			if (!keepExistingTags || tags.Duration == TimeSpan.Zero)
			{
				tags.Duration = properties.Duration;
			}
			if (!keepExistingTags || string.IsNullOrEmpty(tags.Lyrics))
			{
				tags.Lyrics = fileTags.Lyrics;
			}
			tags.MediaType = ToMediaType(properties.MediaTypes);
			if (!keepExistingTags || string.IsNullOrEmpty(tags.PureTitle))
			{
				// The suffix is split off the stored title here; OnTransferTags joins PureTitle
				// and TitleSuffix again with a space when saving.
				tags.TitleSuffix = fileTags.Title.GetSuffix(out string pureTitle);
				tags.PureTitle = pureTitle;
			}

			if (!keepExistingTags || string.IsNullOrEmpty(tags.getPrimaryPicturePath()))
			{
				if (fileTags.Pictures?.Any() == true)
				{
					// Names are cleared only when the file has pictures, so a file without
					// pictures keeps the names already present.
					tags.PictureNames.Clear();
					foreach (IPicture picture in fileTags.Pictures)
					{
						SavePicture(tags, picture);
					}
				}
			}

			tags.Width = properties.VideoWidth;
			tags.Height = properties.VideoHeight;

			// For AAC the duration from the audio cutter replaces the TagLib# value, but only when
			// it reports a non-zero length.
			if (System.IO.Path.GetExtension(file.Name).Equals(".AAC", StringComparison.OrdinalIgnoreCase))
			{
				int milliseconds = TormeraComponents.TormeraKernelBase.Features.getAudioCutter()?.GetTimeLength(file.Name) ?? 0;
				if (milliseconds != 0)
				{
					tags.Duration = TimeSpan.FromMilliseconds(milliseconds);
				}
			}
		}

		/// <summary>
		/// The file name is the MD5 of the picture bytes plus the MIME subtype, so identical
		/// pictures share one file and an existing file is not written again. Failures are logged
		/// and the name is not added.
		/// </summary>
		private static void SavePicture(TagsCollection tags, IPicture picture)
		{
			string pictureFileName = "Unknown Picture";
			try
			{
				var pictureHash = MediaManager.Utils.FileUtils.GetMd5(picture.Data.Data);
				var extension = picture.MimeType?.Split(new char[] { '/' }).LastOrDefault();
				// With no MIME type the result ends in a dot, which is trimmed, leaving just the
				// hash.
				pictureFileName = $"{pictureHash}.{extension}".TrimEnd('.');//extension is optional

				string tempFolder = MoSettings.Instance.CoversFolder;
				string fileName = Path.Combine(tempFolder, pictureFileName);
				if (!Directory.Exists(tempFolder))
				{
					Directory.CreateDirectory(tempFolder);
				}
				if (!System.IO.File.Exists(fileName))
				{
					System.IO.File.WriteAllBytes(fileName, picture.Data.Data);
				}
				tags.PictureNames.Add(pictureFileName);
			}
			catch (System.Exception exc)
			{
				MoManager.Logger.Warn($"Cannot save picture '{pictureFileName}' to temp folder.", exc);
			}
		}

		private static TagsCollection.MediaTypes ToMediaType(TagLib.MediaTypes taglibMediaType)
		{
			// This relies on both enums having the same numeric values.
			return (TagsCollection.MediaTypes)taglibMediaType;
		}

		/// <summary>
		/// A direct write is tried first; if the source cannot open a write stream or the write
		/// throws, the file is downloaded, tagged locally and uploaded again.
		/// </summary>
		public void SaveTags(MediaFile mediaFile, TagsCollection tags)
		{
			string path = mediaFile.Path;
			string extension = Path.GetExtension(path).ToUpperInvariant();
			if (extension == ".WAV")
			{
				Logger.Info($"The tags for WAV files are not saved.");
				return;
			}
			if (!mediaFile.FileInfo.CanSeek && extension == ".MP4")
			{
				Logger.Info($"The tags for mp4 files are not saved for WPD and cloud devices");
				return;
			}
			if (mediaFile.FileInfo.CanOpenWriteStream)
			{
				try
				{
					using (File file = TagLib.File.Create(new FileAbstraction(mediaFile.FileInfo)))
					{
						OnTransferTags(file, tags);
						file.Save();
					}
					return;
				}
				catch (Exception exception)
				{
					Logger.Info($"Cannot save tags for '{path}'. ", exception);
				}
			}
			//	try to perform a 'download -> save tags -> upload' cycle
			Logger.Info($"Try to perform a 'download -> save tags -> upload' cycle for '{path}'");
			try
			{
				string localFilePath = FileExtension.Download(mediaFile);
				// The hash is taken before and after saving so the upload and the data update
				// happen only when the local file really changed.
				string prevFileHash = MediaManager.Utils.FileUtils.BuildFileHash(localFilePath);
				using (File file = TagLib.File.Create(localFilePath))
				{
					OnTransferTags(file, tags);
					file.Save();
				}
				var newFileHash = MediaManager.Utils.FileUtils.BuildFileHash(localFilePath);
				if (newFileHash != prevFileHash)
				{
					FileExtension.Upload(mediaFile);
					mediaFile.Hash = newFileHash;
					var dataUpdateMessage = new DataUpdateMessage(new[] { mediaFile })
					{
						// Only the stored hash is updated here; view models are not refreshed.
						UpdateVms = false,
					};
					MoManager.Instance.Data.Update(dataUpdateMessage);
				}
			}
			catch (System.Exception exception)
			{
				Logger.Info($"Cannot save tags for by using the 'download -> save tags -> upload' cycle for '{path}'. ", exception);
			}
		}

		private static void OnTransferTags(File file, TagsCollection tags)
		{
			Tag fileTags = file.Tag;
			Properties properties = file.Properties;

			// Null values are written as a single empty entry, which clears the field in the file.
			fileTags.Genres = new[] { tags.Genre ?? "" };
			fileTags.Performers = new[] { tags.Artist ?? "" };
			fileTags.AlbumArtists = new[] { tags.AlbumArtist ?? "" };
			fileTags.Album = tags.Album;
			fileTags.Title = (tags.PureTitle + " " + tags.TitleSuffix).Trim();
			fileTags.Track = (uint)tags.TrackNumber;
			fileTags.Year = (uint)tags.Year;
			fileTags.Lyrics = tags.Lyrics;

			// With no picture names, the pictures already in the file are left unchanged. Names
			// whose files are missing from the covers folder are dropped by NotNull.
			if (tags.PictureNames.Count > 0)
			{
				fileTags.Pictures = (from pictureName in tags.PictureNames
									 select CreatePicture(pictureName))
					.NotNull()
					.ToArray();
			}
		}

		/// <summary>
		/// Exceptions are logged, not thrown; if reading fails partway, tags may hold a mix of old
		/// and new values.
		/// </summary>
		public void SafeReadTags(string filePath, TagsCollection tags, bool keepExistingTags)
		{
			try
			{
				MoManager.Logger.Debug($"SafeReadTags: input tags are {tags.logTags()}");
				using (File file = File.Create(filePath))
				{
					readTags(file, tags, keepExistingTags);
				}
				MoManager.Logger.Debug($"SafeReadTags: read tags from '{filePath}': {tags.logTags()}");
			}
			catch (Exception exception)
			{
				MoManager.Logger.Error($"Cannot reads tags from '{filePath}'.", exception);
			}
		}

		public void SafeSaveTags(string filePath, TagsCollection tags)
		{
			if (Path.GetExtension(filePath).ToUpperInvariant() == ".WAV")
			{
				Logger.Info($"The tags for WAV files are not saved.");
				return;
			}
			MoManager.Logger.Debug($"SafeSaveTags: trying to save tags '{tags.logTags()}' to file '{filePath}'");
			try
			{
				using (File file = File.Create(filePath))
				{
					OnTransferTags(file, tags);
					file.Save();
				}
			}
			catch (Exception exception)
			{
				MoManager.Logger.Error($"SafeSaveTags: cannot save tags to '{filePath}'.", exception);
			}
		}

		public void ClearTags(string filePath)
		{
			try
			{
				using (File file = File.Create(filePath))
				{
					file.RemoveTags(TagTypes.AllTags);
					file.Save();
				}
			}
			catch (Exception exception)
			{
				MoManager.Logger.Error($"ClearTags: cannot clear tags for '{filePath}'.", exception);
			}
		}

		/// <summary>
		/// Returns null when the covers file is missing or cannot be loaded, so callers must filter
		/// nulls.
		/// </summary>
		private static IPicture CreatePicture(string pictureName)
		{
			try
			{
				var tempFolder = MoSettings.Instance.CoversFolder;
				var filePath = Path.Combine(tempFolder, pictureName);
				if (System.IO.File.Exists(filePath))
				{
					return new Picture(filePath);
				}
			}
			catch (System.Exception exc)
			{
				MoManager.Logger.Warn($"Cannot save picture '{pictureName}' to file.", exc);
			}

			return null;
		}

		private class FileAbstraction : File.IFileAbstraction
		{
			private readonly IFileInfo fileInfo;

			/// <summary>
			/// Creates a new instance to represent the file passed as <paramref name="fileInfo"/>.
			/// </summary>
			/// <param name="fileInfo">
			/// A <see cref="IFileInfo"/> object to create a file abstraction for.
			/// </param>
			public FileAbstraction(IFileInfo fileInfo)
			{
				this.fileInfo = fileInfo;
			}

			/// <summary>
			/// Gets the name of the file represented by the current instance.
			/// </summary>
			/// <value>
			/// A <see cref="string" /> object containing the complete name of the
			/// file used to create the current instance.
			/// </value>
			public string Name => fileInfo.Path;

			/// <summary>
			/// Gets the length of the file represented by the current
			/// instance.
			/// </summary>
			/// <value>
			/// A <see cref="long"/> value containing the length (in bytes) of the
			/// for the file used to create the current instance.
			/// </value>
			public long Length => fileInfo.Length;

			/// <summary>
			/// Gets a readable, seekable (see remarks) stream for the
			/// file represented by the current instance.
			/// </summary>
			/// <value>
			/// A <see cref="Stream" /> object opened for reading.
			/// </value>
			/// <remarks>
			/// The streams provided must be seekable via the
			/// <see cref="Stream.Seek" /> method and the
			/// <see cref="Stream.CanSeek" /> property. Failure to do so will
			/// result in errors such as <c>TagLib.CorruptFileException
			/// (Unable to find sync word.)</c> during read operations.
			/// </remarks>
			public Stream ReadStream
			{
				get
				{
					Stream stream = fileInfo.OpenRead(false);
					// Reading the whole stream to build the hash leaves it at the end, so the
					// position is set back to 0 before TagLib# reads it.
					fileInfo.FileHash = MediaManager.Utils.FileUtils.BuildFileHash(stream);
					stream.Position = 0;
					return stream;
				}
			}

			/// <summary>
			/// Gets a writeable, seekable (see remarks) stream for the
			/// file represented by the current instance.
			/// </summary>
			/// <value>
			/// A <see cref="Stream" /> object opened for writing.
			/// </value>
			/// <remarks>
			/// The streams provided must be seekable via the
			/// <see cref="Stream.Seek" /> method and the
			/// <see cref="Stream.CanSeek" /> property. Failure to do so will
			/// result in errors such as <c>TagLib.CorruptFileException
			/// (Unable to find sync word.)</c> during read operations.
			/// </remarks>
			public Stream WriteStream => fileInfo.OpenWrite();

			/// <summary>
			/// Closes a stream previously fetched using the
			/// <see cref="ReadStream" /> or <see cref="WriteStream" />
			/// properties.
			/// </summary>
			/// <param name="stream">
			/// A <see cref="Stream" /> object to close.
			/// </param>
			public void CloseStream(Stream stream)
			{
				fileInfo.CloseStream(stream);
			}
		}
	}
}
