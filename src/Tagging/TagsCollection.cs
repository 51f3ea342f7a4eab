using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MediaManager.Config;
using MediaManager.Model;

namespace MediaManager.Tagging
{
	/// <summary>
	/// The tags of a file as read from or written to it.
	/// </summary>
	public class TagsCollection
	{
		/// <summary>
		/// Kinds of streams a file holds; the values are those of the tag library.
		/// </summary>
		[Flags]
		public enum MediaTypes
		{
			None = 0,
			Audio = 1,
			Video = 2,
			Photo = 4,
			Text = 8
		}

		public TagsCollection()
		{
		}

		public string Artist { get; set; }

		public string AlbumArtist { get; set; }

		public string Album { get; set; }

		public string Genre { get; set; }

		public string PureTitle { get; set; }

		public string TitleSuffix { get; set; }

		public int TrackNumber { get; set; }

		public int Year { get; set; }

		/// <summary>
		/// Audio bitrate in kbit/s as the tag library reports it.
		/// </summary>
		public int Bitrate { get; set; }

		public TimeSpan Duration { get; set; }

		public string Lyrics { get; set; }

		public MediaTypes MediaType { get; set; }

		public int Width { get; set; }

		public int Height { get; set; }

		/// <summary>
		/// Names of the picture files in the covers folder (or picture addresses).
		/// </summary>
		public List<string> PictureNames { get; } = new List<string>();

		/// <summary>
		/// Full path of the first picture; null when there is none.
		/// </summary>
		public string getPrimaryPicturePath()
		{
			var pictureName = PictureNames.FirstOrDefault(n => !string.IsNullOrEmpty(n));
			if (pictureName == null)
			{
				return null;
			}

			if (Uri.TryCreate(pictureName, UriKind.Absolute, out _) || Path.IsPathRooted(pictureName))
			{
				return pictureName;
			}

			return Path.Combine(MoSettings.Instance.CoversFolder, pictureName);
		}

		/// <summary>
		/// The tags in one line for the log.
		/// </summary>
		public string logTags()
		{
			return $"Artist='{Artist}', AlbumArtist='{AlbumArtist}', Album='{Album}', Genre='{Genre}', Title='{PureTitle}', Suffix='{TitleSuffix}', " +
				$"Track={TrackNumber}, Year={Year}, Bitrate={Bitrate}, Duration={Duration}, MediaType={MediaType}, Pictures={PictureNames.Count}";
		}

		/// <summary>
		/// A media file with these tags when the file has an audio or a video stream, otherwise an
		/// other file. The caller sets the path, the collection and the media type.
		/// </summary>
		public static FileBase MusicTagsToFile(TagsCollection tags)
		{
			var hasVideo = tags.MediaType.HasFlag(MediaTypes.Video);
			if (!hasVideo && !tags.MediaType.HasFlag(MediaTypes.Audio))
			{
				return new OtherFile();
			}

			var mediaFile = new MediaFile
			{
				Artist = tags.Artist,
				AlbumArtist = tags.AlbumArtist,
				Album = tags.Album,
				Genre = tags.Genre,
				TrackNumber = tags.TrackNumber,
				Year = tags.Year,
				Bitrate = tags.Bitrate,
				Duration = tags.Duration,
				Lyrics = tags.Lyrics,
				Flags = hasVideo ? FlagTypes.VideoCapable : FlagTypes.AudioCapable
			};
			mediaFile.SetTitle(tags.PureTitle, tags.TitleSuffix);
			tags.PictureNames.ForEach(mediaFile.AddPictureName);

			return mediaFile;
		}
	}
}
