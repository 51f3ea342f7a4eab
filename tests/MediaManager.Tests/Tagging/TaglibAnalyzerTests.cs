/*
 * Checks a TagLib-based tags analyzer on small mp3 files that TestMp3 writes into a "music"
 * subfolder of the test data folder, reading and saving through ReadTags, SaveTags, SafeReadTags
 * and SafeSaveTags. xUnit makes a new instance for each test, so the constructor gives every test
 * its own fixed device, whose audio base folder is that subfolder, and a collection on it. Tests
 * that read go through device.IO for a file info, and tests that save wrap a path with
 * MediaFileAt. Embedded pictures are checked in the settings' covers folder under MD5-based names.
 * A text file posing as mp3 and a wav file must come out byte for byte unchanged.
 */
using System;
using System.IO;
using System.Linq;
using MediaManager.Config;
using MediaManager.IO;
using MediaManager.Model;
using MediaManager.Tagging;
using MediaManager.Tests.Config;
using MediaManager.Utils;
using Xunit;

namespace MediaManager.Tests.Tagging
{
	/// <summary>
	/// Tags of small mp3 files on a local device, read and written through the module's tags
	/// analyzer. Embedded pictures go to the covers folder of the data folder.
	/// </summary>
	[Collection(DataFolderCollection.Name)]
	public class TaglibAnalyzerTests : DataFolderTestBase
	{
		/// <summary>
		/// Picture payload that FullTags embeds; its stored name is expected to be GetMd5(Cover)
		/// plus ".png", taken from the image/png mime type.
		/// </summary>
		private static readonly byte[] Cover = { 1, 2, 3, 4, 5, 6, 7, 8 };
		private readonly ITagsAnalyzer analyzer = new TaglibAnalyzer();
		private readonly string music;
		private readonly Device device;
		private readonly Collection collection;

		public TaglibAnalyzerTests()
		{
			music = Path.Combine(Folder, "music");
			Directory.CreateDirectory(music);
			// DeviceIO.Factory is static, so it is shared across the test process; it is assigned
			// before any test reaches device.IO.
			DeviceIO.Factory = new DeviceIOFactory();
			device = new Device { Id = "Tags", Name = "Tags", Type = DeviceTypes.Fix, AudioBaseFolder = new RootDirectory(music) };
			collection = new Collection { Device = device };
		}

		/// <summary>
		/// With a null callback the file is still saved through TagLib, only without tag values.
		/// </summary>
		private string WriteMp3(string name, Action<TagLib.Tag> tag = null)
		{
			var path = Path.Combine(music, name);
			TestMp3.Write(path, tag);
			return path;
		}

		/// <summary>
		/// Fills every field the read test checks; the title "Song (Live)" is what comes back split
		/// into PureTitle "Song" and TitleSuffix "(Live)".
		/// </summary>
		private static void FullTags(TagLib.Tag tag)
		{
			tag.Performers = new[] { "Alpha" };
			tag.AlbumArtists = new[] { "Various" };
			tag.Album = "First Album";
			tag.Genres = new[] { "Pop" };
			tag.Title = "Song (Live)";
			tag.Track = 7;
			tag.Year = 1999;
			tag.Lyrics = "la la";
			tag.Pictures = new TagLib.IPicture[] { new TagLib.Picture(new TagLib.ByteVector(Cover)) { MimeType = "image/png" } };
		}

		private MediaFile MediaFileAt(string path)
		{
			return new MediaFile { Collection = collection, Path = path };
		}

		[Fact]
		public void TagsAreReadFromAFileOnADeviceIntoAMediaFile()
		{
			var path = WriteMp3("a.mp3", FullTags);
			// ReadTags takes this file info rather than a path, and the same object's FileHash is
			// compared with FileUtils.BuildFileHash afterwards.
			var fileInfo = device.IO.GetFile(path);

			// Reading also stores the embedded picture in the covers folder, which the last
			// assertion opens.
			var tags = analyzer.ReadTags(fileInfo);
			var mediaFile = Assert.IsType<MediaFile>(TagsCollection.MusicTagsToFile(tags));

			Assert.Equal("Alpha", mediaFile.Artist);
			Assert.Equal("Various", mediaFile.AlbumArtist);
			Assert.Equal("First Album", mediaFile.Album);
			Assert.Equal("Pop", mediaFile.Genre);
			Assert.Equal("Song", mediaFile.PureTitle);
			Assert.Equal("(Live)", mediaFile.TitleSuffix);
			Assert.Equal(7, mediaFile.TrackNumber);
			Assert.Equal(1999, mediaFile.Year);
			Assert.Equal("la la", mediaFile.Lyrics);
			Assert.Equal(128, mediaFile.Bitrate);
			// TestMp3 writes 40 frames of about 26 ms, about 1 s in all, well above the 0.5 s
			// bound.
			Assert.True(mediaFile.Duration > TimeSpan.FromSeconds(0.5));
			Assert.Equal(FlagTypes.AudioCapable, mediaFile.Flags);
			Assert.Equal(TagsCollection.MediaTypes.Audio, tags.MediaType);
			Assert.Equal(FileUtils.BuildFileHash(path), fileInfo.FileHash);

			var pictureName = FileUtils.GetMd5(Cover) + ".png";
			Assert.Equal(new[] { pictureName }, mediaFile.PictureNames.ToArray());
			Assert.Equal(Cover, File.ReadAllBytes(Path.Combine(MoSettings.Instance.CoversFolder, pictureName)));
		}

		[Fact]
		public void TagsSavedToAMediaFileAreReadAgain()
		{
			var path = WriteMp3("a.mp3", FullTags);
			// Genre, Lyrics and PictureNames stay unset here while the file holds all three from
			// FullTags.
			var tags = new TagsCollection
			{
				Artist = "Beta",
				AlbumArtist = "Beta",
				Album = "Second Album",
				PureTitle = "Other Song",
				TitleSuffix = "(Remix)",
				TrackNumber = 2,
				Year = 2005,
			};

			analyzer.SaveTags(MediaFileAt(path), tags);
			var read = analyzer.ReadTags(device.IO.GetFile(path));

			Assert.Equal("Beta", read.Artist);
			Assert.Equal("Second Album", read.Album);
			Assert.Equal("Other Song", read.PureTitle);
			Assert.Equal("(Remix)", read.TitleSuffix);
			Assert.Equal(2, read.TrackNumber);
			Assert.Equal(2005, read.Year);
			// Empty values clear the field in the file; pictures stay when no names are given.
			Assert.True(string.IsNullOrEmpty(read.Genre));
			Assert.True(string.IsNullOrEmpty(read.Lyrics));
			Assert.Single(read.PictureNames);
		}

		[Fact]
		public void PicturesAreWrittenFromTheCoversFolderAndMissingOnesAreDropped()
		{
			var source = WriteMp3("a.mp3", FullTags);
			// Reading the source stores its cover under this name in the covers folder, where the
			// save of the target loads it from.
			var pictureName = analyzer.ReadTags(device.IO.GetFile(source)).PictureNames.Single();
			var target = WriteMp3("b.mp3");
			var tags = new TagsCollection { PureTitle = "With Cover" };
			// "missing.png" has no file in the covers folder and comes first, so the check shows
			// it is dropped without stopping the real name after it: exactly one picture ends up
			// in the file.
			tags.PictureNames.Add("missing.png");
			tags.PictureNames.Add(pictureName);

			analyzer.SafeSaveTags(target, tags);

			// Opened with TagLib directly, so the check does not depend on ReadTags.
			using (var file = TagLib.File.Create(target))
			{
				var picture = Assert.Single(file.Tag.Pictures);
				Assert.Equal(Cover, picture.Data.Data);
			}
		}

		[Fact]
		public void KeepExistingTagsFillsOnlyEmptyFields()
		{
			var path = WriteMp3("a.mp3", FullTags);
			var kept = new TagsCollection { Artist = "Kept", PureTitle = "Kept Title", Year = 2020, MediaType = TagsCollection.MediaTypes.Video };
			kept.PictureNames.Add("kept.png");

			// With true, values already in the collection stay and only empty ones are filled from
			// the file: Artist "Kept" stays, Album null becomes "First Album", TrackNumber becomes
			// 7.
			analyzer.SafeReadTags(path, kept, true);

			Assert.Equal("Kept", kept.Artist);
			Assert.Equal("Kept Title", kept.PureTitle);
			// The file's "(Live)" is not taken as suffix while a title is kept.
			Assert.Null(kept.TitleSuffix);
			Assert.Equal(2020, kept.Year);
			Assert.Equal(new[] { "kept.png" }, kept.PictureNames.ToArray());
			Assert.Equal("First Album", kept.Album);
			Assert.Equal(7, kept.TrackNumber);
			// MediaType follows the file even in keep mode: Video becomes Audio.
			Assert.Equal(TagsCollection.MediaTypes.Audio, kept.MediaType);

			var replaced = new TagsCollection { Artist = "Old", PureTitle = "Old Title", Year = 2020 };
			replaced.PictureNames.Add("old.png");

			// With false every read field replaces the old one, the picture list included.
			analyzer.SafeReadTags(path, replaced, false);

			Assert.Equal("Alpha", replaced.Artist);
			Assert.Equal("Song", replaced.PureTitle);
			Assert.Equal("(Live)", replaced.TitleSuffix);
			Assert.Equal(1999, replaced.Year);
			Assert.Equal(new[] { FileUtils.GetMd5(Cover) + ".png" }, replaced.PictureNames.ToArray());
		}

		[Fact]
		public void AFileTagLibCannotReadIsLeftAsItIs()
		{
			var path = Path.Combine(music, "broken.mp3");
			File.WriteAllText(path, "not music at all");
			var tags = new TagsCollection { Artist = "Before" };

			// ReadTags lets the failure escape; the calls below must complete without an
			// exception.
			Assert.ThrowsAny<Exception>(() => analyzer.ReadTags(device.IO.GetFile(path)));

			analyzer.SafeReadTags(path, tags, false);
			Assert.Equal("Before", tags.Artist);

			analyzer.SafeSaveTags(path, tags);
			analyzer.SaveTags(MediaFileAt(path), tags);
			// Unchanged text shows that neither save wrote into the file.
			Assert.Equal("not music at all", File.ReadAllText(path));
		}

		[Fact]
		public void WavFilesAreNotTagged()
		{
			// A short silent PCM wave file, which TagLib could tag.
			var path = Path.Combine(music, "a.wav");
			// RIFF header, a 16-byte PCM fmt chunk and an 800-byte data chunk of zero samples.
			using (var writer = new BinaryWriter(File.Create(path)))
			{
				writer.Write(new[] { 'R', 'I', 'F', 'F' });
				// RIFF size: the 36 header bytes after this field plus 800 data bytes.
				writer.Write(36 + 800);
				writer.Write(new[] { 'W', 'A', 'V', 'E', 'f', 'm', 't', ' ' });
				writer.Write(16);
				writer.Write((short)1);
				writer.Write((short)1);
				// 8000 Hz mono with 8-bit samples in 1-byte blocks, so 800 samples last 0.1 s.
				writer.Write(8000);
				writer.Write(8000);
				writer.Write((short)1);
				writer.Write((short)8);
				writer.Write(new[] { 'd', 'a', 't', 'a' });
				writer.Write(800);
				writer.Write(new byte[800]);
			}
			// The exact bytes are kept so that any write at all fails the comparison.
			var before = File.ReadAllBytes(path);

			// Both save paths are tried, as each has to leave wav files alone.
			analyzer.SaveTags(MediaFileAt(path), new TagsCollection { Artist = "X" });
			analyzer.SafeSaveTags(path, new TagsCollection { Artist = "X" });

			Assert.Equal(before, File.ReadAllBytes(path));
		}
	}
}
