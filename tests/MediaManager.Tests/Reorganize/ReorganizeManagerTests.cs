/*
 * Tests how ReorganizeManager turns a device's naming rule and a file's tags into a target path,
 * then moves the file there on disk. Each test creates files in an "incoming" folder under the
 * device's music base folder, so every file starts off its rule's path. The tests cover fallbacks
 * for empty tags, rules that are invalid, a missing video folder, separator cleanup and clashing
 * target names.
 */
using System.IO;
using System.Linq;
using MediaManager.IO;
using MediaManager.Model;
using MediaManager.Reorganize;
using MediaManager.Tests.Config;
using Xunit;

namespace MediaManager.Tests.Reorganize
{
	/// <summary>
	/// Files of a device on a local folder, named and moved after the device's rules (the
	/// default rules of a new data folder).
	/// </summary>
	[Collection(DataFolderCollection.Name)]
	public class ReorganizeManagerTests : DataFolderTestBase
	{
		/// <summary>
		/// One manager is shared by all reorganizations in a test. A later call on the same file
		/// therefore sees the result of the earlier one.
		/// </summary>
		private readonly ReorganizeManager manager = new ReorganizeManager();
		private readonly string music;
		private readonly Device device;

		public ReorganizeManagerTests()
		{
			music = Path.Combine(Folder, "Music");
			// The device's file access goes through DeviceIO.Factory, so the factory is set before
			// the device is built or used.
			DeviceIO.Factory = new DeviceIOFactory();
			device = new Device
			{
				Id = "Local",
				Name = "Local",
				Type = DeviceTypes.Fix,
				AudioBaseFolder = new RootDirectory(music),
				VideoBaseFolder = new RootDirectory(Path.Combine(Folder, "Videos")),
				MusicSimpleRuleName = @"Artist\Album\nr Title",
				MoviesSimpleRuleName = "Series (s_no x e_no) - Title",
			};
		}

		/// <summary>
		/// Each file's content is its own name. After a move, the test can still tell by the
		/// content which file landed where.
		/// </summary>
		private MediaFile NewFile(string name, MediaTypes mediaType = MediaTypes.Music)
		{
			var path = Path.Combine(music, "incoming", name);
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.WriteAllText(path, name);
			// The collection links the file to the device, which is where the manager takes its
			// base folders and rules from.
			return new MediaFile { Collection = new Collection { Device = device }, Path = path, MediaType = mediaType };
		}

		[Fact]
		public void ReorganizingMovesTheFileIntoTheSubfoldersItsDeviceRuleGives()
		{
			var file = NewFile("x.mp3");
			file.Artist = "Queen";
			file.Album = "Innuendo";
			file.TrackNumber = 3;
			file.PureTitle = "Bijou";

			Assert.Equal(ReorganizeResults.Success, manager.Reorganize(file));

			// The rule "Artist\Album\nr Title" with Queen, Innuendo, 3 and Bijou gives
			// Queen\Innuendo\3 Bijou.mp3 under the audio base folder.
			var expected = Path.Combine(music, "Queen", "Innuendo", "3 Bijou.mp3");
			Assert.Equal(expected, file.Path);
			Assert.Equal("x.mp3", File.ReadAllText(expected));
			Assert.False(File.Exists(Path.Combine(music, "incoming", "x.mp3")));
			Assert.True(file.IsRuleCompliant);
			// The file already sits at its rule's path, so a second run reports NothingChanged.
			Assert.Equal(ReorganizeResults.NothingChanged, manager.Reorganize(file));
		}

		[Fact]
		public void EmptyTagsTakeTheFallbackOrLeaveOutTheirPartAndTheOptionalTextAroundIt()
		{
			var song = NewFile("song.mp3");
			// String resources are their keys here: the fallbacks are the localized "Unknown ...".
			Assert.Equal(Path.Combine(music, "TabMusic_UnknownArtist", "TabMusic_UnknownAlbum", "Rule_FallbackValue_Title.mp3"), manager.GetFilePath(song));
			song.Artist = "Queen";
			song.PureTitle = "Bijou";
			// With the artist and title set, only the empty album still takes its fallback.
			Assert.Equal(Path.Combine(music, "Queen", "TabMusic_UnknownAlbum", "Bijou.mp3"), manager.GetFilePath(song));

			var episode = NewFile("e.mp4", MediaTypes.VideoMp4);
			episode.Artist = "Show";
			episode.PureTitle = "Pilot";
			var videos = Path.Combine(Folder, "Videos");
			// Artist fills the Series part. With no season or episode number, the bracketed part
			// and the space before it are left out.
			Assert.Equal(Path.Combine(videos, "Show - Pilot.mp4"), manager.GetFilePath(episode));
			episode.Video.TvSeasonNumber = 1;
			// A season number alone does not bring the bracketed part back. Only with both numbers
			// (line below) does "(1 x 2)" appear.
			Assert.Equal(Path.Combine(videos, "Show - Pilot.mp4"), manager.GetFilePath(episode));
			episode.Video.TvEpisodeNumber = 2;
			Assert.Equal(Path.Combine(videos, "Show (1 x 2) - Pilot.mp4"), manager.GetFilePath(episode));
		}

		[Fact]
		public void AnInvalidRuleLeavesTheFileWhereItIs()
		{
			var file = NewFile("x.mp3");
			file.Artist = "Queen";
			var rule = new Rule(RuleTypes.All, "Text only");
			rule.RuleAttributes.Add(new TextOnlyAttribute("same name for all"));

			// A rule made only of text would give every file the same name, so it counts as
			// invalid and nothing is moved.
			Assert.Equal(ReorganizeResults.NothingChanged, manager.Reorganize(file, rule));

			Assert.False(rule.IsValid);
			Assert.Equal("RuleEditor_Error_MissingFileAttribute", rule.ErrorMessage);
			Assert.Equal(Path.Combine(music, "incoming", "x.mp3"), file.Path);
			// The incoming folder still holds the one original file, under its original name.
			Assert.Equal(new[] { "x.mp3" }, Directory.GetFiles(Path.Combine(music, "incoming")).Select(Path.GetFileName).ToArray());
		}

		[Fact]
		public void AVideoForADeviceWithoutAVideoFolderIsNamedByTheFallbackRuleAndStaysWhereItIs()
		{
			device.VideoBaseFolder = null;
			var clip = NewFile("c.mp4", MediaTypes.VideoMp4);
			clip.Artist = "Show";
			clip.PureTitle = "Pilot";

			// The path for a copy is only the file name from the fallback rule, with no folder in
			// front.
			Assert.Equal("Show - Pilot.mp4", manager.GetFilePathForCopy(clip, device));
			Assert.Equal(ReorganizeResults.NothingChanged, manager.Reorganize(clip));
			Assert.Equal(Path.Combine(music, "incoming", "c.mp4"), clip.Path);
		}

		[Fact]
		public void CleaningUpARuleKeepsOneOfTwoFolderSeparatorsInARow()
		{
			var rule = new Rule(RuleTypes.All, "Two levels");
			rule.RuleAttributes.Add(new RuleAttribute("Artist"));
			rule.RuleAttributes.Add(new SeparatorAttribute(true));
			rule.RuleAttributes.Add(new SeparatorAttribute(true));
			rule.RuleAttributes.Add(new RuleAttribute("Title"));

			// Cleanup turns two folder separators in a row into one, so the path has no empty
			// folder level between artist and title.
			rule.Cleanup();

			Assert.Equal(Path.Combine("Queen", "Bijou"), rule.GetPath(new MediaFile { Artist = "Queen", PureTitle = "Bijou" }));
		}

		[Fact]
		public void AFileThatWouldTakeTheNameOfAnotherGetsANumberAndStillCountsAsOrganized()
		{
			var first = NewFile("a.mp3");
			var second = NewFile("b.mp3");
			foreach (var file in new[] { first, second })
			{
				file.Artist = "Queen";
				file.Album = "Innuendo";
				file.PureTitle = "Bijou";
			}

			Assert.Equal(ReorganizeResults.Success, manager.Reorganize(first));
			// Both files map to the same target, so the second one is given a number to keep the
			// names apart.
			Assert.Equal(ReorganizeResults.Success, manager.Reorganize(second));

			Assert.NotEqual(first.Path, second.Path);
			Assert.Equal("a.mp3", File.ReadAllText(first.Path));
			Assert.Equal("b.mp3", File.ReadAllText(second.Path));
			Assert.True(first.IsRuleCompliant);
			Assert.True(second.IsRuleCompliant);
			// A numbered name still counts as compliant, so a repeated run changes nothing.
			Assert.Equal(ReorganizeResults.NothingChanged, manager.Reorganize(second));
		}
	}
}
