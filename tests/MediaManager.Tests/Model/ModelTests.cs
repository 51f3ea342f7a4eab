/*
 * Checks model rules that need no device IO. MergeTo writes scanned tag and file values over a
 * stored file but keeps its id, source, review state, quality score, duplicate visibility and
 * autorip data. RootDirectory matching ignores case and sibling folders with the same prefix.
 * Device.GetRootDirectory maps a path to its base folder and the media type of its output folder.
 */
using System.IO;
using System.Linq;
using MediaManager.Model;
using MediaManager.Tagging;
using MediaManager.Utils;
using Xunit;

namespace MediaManager.Tests.Model
{
	public class ModelTests
	{
		[Fact]
		public void MergingAScannedFileKeepsTheStoredIdAndWhereTheFileCameFrom()
		{
			var stored = new MediaFile { Id = 5, Artist = "Old", Genre = "Rock", SourceType = SourceType.Autoripper, IsReviewed = true, QualityScore = 40, IsDuplicateVisible = false };
			stored.Autorip.StationName = "Radio";
			var scanned = new MediaFile { Artist = "New", Size = 100 };

			scanned.MergeTo(stored);

			Assert.Equal(5, stored.Id);
			Assert.Equal("New", stored.Artist);
			// Scanned values are copied even when empty: the stored Rock is replaced by the
			// scanned null.
			Assert.Null(stored.Genre);
			Assert.Equal(100, stored.Size);
			Assert.Equal(SourceType.Autoripper, stored.SourceType);
			Assert.True(stored.IsReviewed);
			Assert.Equal(40, stored.QualityScore);
			Assert.False(stored.IsDuplicateVisible);
			Assert.Equal("Radio", stored.Autorip.StationName);
		}

		[Fact]
		public void RootDirectoriesContainTheirSubfoldersOnly()
		{
			var music = new RootDirectory(Path.Combine("data", "Music"));

			// The match ignores case: data\Music contains Data\music\a.mp3.
			Assert.True(music.Contains(Path.Combine("Data", "music", "a.mp3").ToNormalizedString()));
			// Music2 starts like Music but is a sibling, so it is not contained.
			Assert.False(music.Contains(Path.Combine("data", "Music2", "a.mp3").ToNormalizedString()));

			var inner = new RootDirectory(Path.Combine("data", "Music", "Rock"));
			var other = new RootDirectory(Path.Combine("data", "Movies"));
			// Rock lies inside Music and is dropped, the null entry goes too, and Music and Movies
			// stay.
			Assert.Equal(new[] { music, other }, RootDirectory.GetCleanedRootDirectories(new[] { inner, music, other, null }));
			// The common folder of data\Music and data\Movies is data with a trailing separator.
			Assert.Equal("data" + Path.DirectorySeparatorChar, RootDirectory.GetCommonFolder(new[] { music.FullPath, other.FullPath }));
		}

		[Fact]
		public void AFileInAnOutputFolderGetsItsMediaType()
		{
			var device = new Device { AudioBaseFolder = new RootDirectory("audio"), HasSimpleCfgAudio = false };
			// The output folder path is relative to the audio base folder, so audio\Books holds
			// audio books.
			device.OutputFolders[MediaTypes.AudioBook] = new Device.OutputFolder { Path = "Books" };

			var root = device.GetRootDirectory(Path.Combine("audio", "Books", "x.mp3"), out var mediaType);

			Assert.Same(device.AudioBaseFolder, root);
			Assert.Equal(RootDirectory.Types.Music, root.Type);
			Assert.Equal(MediaTypes.AudioBook, mediaType);

			device.GetRootDirectory(Path.Combine("audio", "x.mp3"), out mediaType);
			// A file directly in the base folder has no output folder and gets MediaTypes.None.
			Assert.Equal(MediaTypes.None, mediaType);
			Assert.Null(device.GetRootDirectory(Path.Combine("elsewhere", "x.mp3"), out _));
		}

		[Fact]
		public void AnAudioOnlyFileInAMoviesFolderIsAudio()
		{
			// An audio-only file found under a Movies root is still classed as audio.
			Assert.True(TagsCollection.MediaTypes.Audio.ComputeMediaType(RootDirectory.Types.Movies).IsAudio());
		}

		private static T RoundTrip<T>(T entity)
		{
			var serializer = new System.Xml.Serialization.XmlSerializer(typeof(T));
			using (var writer = new StringWriter())
			{
				serializer.Serialize(writer, entity);
				using (var reader = new StringReader(writer.ToString()))
				{
					return (T)serializer.Deserialize(reader);
				}
			}
		}
	}
}
