/*
 * Writes a devices.xml of the previous version into PreviousVersionData and checks what the import
 * makes of it. The first test goes through a whole start of the example program in a child
 * process, the second calls OldDataImportHelper.ImportOldDevices directly. Old rule names in colon
 * form become current rule texts and an unknown rule stays as written. Player paths lose their
 * host part while a fixed device keeps its full network path. The old list is copied to the backup
 * folder; the old folder is removed when it held only devices.xml, while other files in it stay.
 */
using System.IO;
using System.Linq;
using BelsaTra.Utils;
using MediaManager.DeviceConfig;
using MediaManager.Tests.Config;
using MediaManager.Xml;
using Xunit;

namespace MediaManager.Tests
{
	/// <summary>
	/// The take-over of the device list of the previous version: the device manager's Initialize
	/// (run by MoManager.Initialize at the start) imports PreviousVersionData\devices.xml of the
	/// data folder into devices.xml, keeps the old list in the backup folder and removes it. A start
	/// is the example program run in a child process on the data folder.
	/// </summary>
	[Collection(DataFolderCollection.Name)]
	public class OldDataImportHelperTests : DataFolderTestBase
	{
		private string OldFolder => Path.Combine(Folder, "PreviousVersionData");

		private string WriteOldDevices(string devices)
		{
			Directory.CreateDirectory(OldFolder);
			// The full text is returned so that the backup can be compared with it exactly.
			var text = "<?xml version=\"1.0\"?>\n<Devices>\n" + devices + "</Devices>\n";
			File.WriteAllText(Path.Combine(OldFolder, "devices.xml"), text);
			return text;
		}

		[Fact]
		public void TheStartTakesOverTheOldDevicesWithCurrentRuleNamesAndKeepsTheOldListOnlyAsBackup()
		{
			var oldMusic = Path.Combine(Folder, "old music");
			Directory.CreateDirectory(oldMusic);
			var old = WriteOldDevices(
				$"<Device DeviceId=\"OFFICE-PC\" DeviceName=\"Office\" Type=\"PC\"><MusicBaseFolder>{oldMusic}</MusicBaseFolder>" +
				"<MusicSimpleRuleName>:ArtistArtistTrackRule:</MusicSimpleRuleName><MoviesSimpleRuleName>:TvEpisodeRule:</MoviesSimpleRuleName>" +
				"<AdvancedRule MediaType=\"Music\" Path=\"Songs\" Rule=\"_genre_artist - track.ext\" /></Device>\n" +
				@"<Device DeviceId=""player-1"" Type=""MpPlayer""><MusicBaseFolder>\\host\share\Music</MusicBaseFolder><MoviesBaseFolder>Videos</MoviesBaseFolder>" +
				@"<OtherInputFolder Path=""\\host\share\Podcasts"" /></Device>" + "\n");
			var music = Path.Combine(Folder, "music");
			Directory.CreateDirectory(music);

			var output = StartTests.RunExample(Folder, music);

			// OFFICE-PC comes back with id PC and keeps its local music folder.
			Assert.Contains($"Device PC: {oldMusic}\n", output);
			// For the player the host part of the network path is removed, leaving share\Music.
			Assert.Contains("Device player-1: share\\Music\n", output);
			var devices = XmlSerializerHelper.Deserialize<XmlDevicesCollection>(Path.Combine(Folder, "devices.xml")).Devices;
			var pc = devices.Single(d => d.DeviceId == "PC");
			Assert.Equal("PC", pc.DeviceName);
			// The old name :ArtistArtistTrackRule: becomes the rule text Artist\Artist - Title.
			Assert.Equal(@"Artist\Artist - Title", pc.MusicSimpleRuleName);
			Assert.Equal("Series (s_no x e_no) - Title", pc.MoviesSimpleRuleName);
			// The old advanced rule _genre_artist - track.ext becomes Genre\Artist - Title.
			Assert.Equal(@"Genre\Artist - Title", pc.AdvancedRules.Single(r => r.MediaType == MediaTypes.Music).Rule);
			var player = devices.Single(d => d.DeviceId == "player-1");
			Assert.Equal("player-1", player.DeviceName);
			// Other input folders of a player lose their host part as well.
			Assert.Equal(@"share\Podcasts", player.OtherInputFolders.Single().Path);

			// Exactly one dated-name copy of the old list is made, byte for byte the same.
			var backup = Assert.Single(Directory.GetFiles(Path.Combine(Folder, "backup"), "devices_*.xml"));
			Assert.Equal(old, File.ReadAllText(backup));
			Assert.False(Directory.Exists(OldFolder));
		}

		[Fact]
		public void OnlyPlayersAndPhonesLoseTheHostOfTheirPathsUnknownRulesStayAndOtherOldDataKeepsItsFolder()
		{
			WriteOldDevices(@"<Device DeviceId=""nas"" DeviceName=""NAS"" Type=""Fix""><MusicBaseFolder>\\host\share\Music</MusicBaseFolder>" +
				"<MusicSimpleRuleName>My own rule</MusicSimpleRuleName></Device>\n");
			File.WriteAllText(Path.Combine(OldFolder, "other.xml"), "other data");
			// The backup folder already exists here, so the import must write into it without
			// creating it.
			Directory.CreateDirectory(Path.Combine(Folder, "backup"));

			OldDataImportHelper.ImportOldDevices();

			var nas = XmlSerializerHelper.Deserialize<XmlDevicesCollection>(DeviceManager.LocalDevicesXmlFile).Devices.Single();
			// A fixed device keeps its full network path, and its own rule name stays unchanged.
			Assert.Equal(@"\\host\share\Music", nas.MusicBaseFolder);
			Assert.Equal("My own rule", nas.MusicSimpleRuleName);
			// Only devices.xml is removed; other.xml keeps the old folder in place.
			Assert.Equal(new[] { "other.xml" }, Directory.GetFiles(OldFolder).Select(Path.GetFileName).ToArray());
		}
	}
}
