/*
 * Tests MoManager.Instance.MusicOrganizer on files of local folder devices that ScannedDeviceAsync
 * writes as tagged mp3s, loads without watching and scans. It covers saving captured tags with
 * renaming by the device rule, duplicate lookup by normalized artist and title, deletion from the
 * library and the disk, playlist entries after a deletion, session records, cutting and playing.
 * Results are read back through MoManager.Instance.Data, TagLib and the MoDb store, so each test
 * sees the shared state of the module as the host does.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using MediaManager.Controls.TagDialog;
using MediaManager.EF;
using MediaManager.Model;
using MediaManager.TabPlaylists;
using MediaManager.Tests.Config;
using MediaManager.Tests.Scanning;
using Xunit;

namespace MediaManager.Tests
{
	/// <summary>
	/// The music organizer the host program gets from MoManager.Instance, used on files of local
	/// folder devices that were loaded and scanned as the module does it.
	/// </summary>
	[Collection(DataFolderCollection.Name)]
	public class MusicOrganizerTests : MoTestDeviceTestBase
	{
		private async Task<Device> ScannedDeviceAsync(string name, params (string artist, string title)[] songs)
		{
			var folder = Path.Combine(Folder, name);
			// Each song is written as "<title>.mp3" with its artist and title as tags.
			songs.ForEach(s => TestMp3.Write(Path.Combine(folder, s.title + ".mp3"), s.artist, s.title));
			var device = await MoTestDevice.LoadAsync(folder, watch: false);
			await MoTestDevice.ScanAsync(device);
			return device;
		}

		[Fact]
		public async Task TagsFromACaptureReplaceTheirFieldsInTheFileWhichIsThenRenamedByTheDeviceRule()
		{
			TestMp3.Write(Path.Combine(Folder, "capture", "Take.mp3"), tag =>
			{
				tag.Performers = new[] { "Alpha" };
				tag.Title = "Take";
				tag.Album = "Record";
				tag.Genres = new[] { "Jazz" };
				tag.Track = 3;
				tag.Year = 1999;
			});
			var device = await ScannedDeviceAsync("capture");
			// The rule is set after the scan, so it applies when the tags are saved.
			device.MusicSimpleRuleName = "Artist - Title";
			var file = (MediaFile)MoManager.Instance.Data.GetFiles(device.Collection).Single();

			// Only artist and title are given; album, genre, track and year must stay as they were
			// in the file.
			MoManager.Instance.MusicOrganizer.SaveTagsFromCapture(file, new TagsInformation { Artist = "Beta", Title = "New Song" });

			Assert.Equal(Path.Combine(Folder, "capture", "Beta - New Song.mp3"), file.Path);
			// The album artist follows the new artist, in the model and in the file's tags.
			Assert.Equal("Beta", file.AlbumArtist);
			using (var tagged = TagLib.File.Create(file.Path))
			{
				Assert.Equal("Beta", tagged.Tag.JoinedPerformers);
				Assert.Equal("Beta", tagged.Tag.JoinedAlbumArtists);
				Assert.Equal("New Song", tagged.Tag.Title);
				Assert.Equal("Record", tagged.Tag.Album);
				Assert.Equal("Jazz", tagged.Tag.JoinedGenres);
				Assert.Equal(3u, tagged.Tag.Track);
				Assert.Equal(1999u, tagged.Tag.Year);
			}
		}

		[Fact]
		public async Task DuplicatesMatchTheNormalizedArtistAndTitleOfTheSameMediaKind()
		{
			var one = await ScannedDeviceAsync("one", ("Alpha", "Song"), ("Alpha", "Other"));
			// The trailing space and the different case must still match the songs of device one.
			var two = await ScannedDeviceAsync("two", ("alpha ", "SONG"));
			var organizer = MoManager.Instance.MusicOrganizer;

			var duplicates = organizer.GetDuplicates("ALPHA", "song", false);

			// Ordering by the bool puts device one (false) before device two (true); Alpha - Other
			// is not a duplicate.
			Assert.Equal(new[] { one.Collection, two.Collection }, duplicates.Select(f => f.Collection).OrderBy(c => c == two.Collection));
			Assert.Contains(organizer.GetBestDuplicate("Alpha", "Song", false), duplicates);
			// With the third argument true nothing is found among these audio files.
			Assert.Empty(organizer.GetDuplicates("Alpha", "Song", true));
			Assert.Null(organizer.GetBestDuplicate("Beta", "Song", false));
		}

		[Fact]
		public async Task TheBestDuplicateIsTheLongerCopyAsSoonAsItIsScanned()
		{
			await ScannedDeviceAsync("short", ("Gamma", "Tune"));
			// 3000 frames make this copy longer than the default one.
			TestMp3.Write(Path.Combine(Folder, "long", "Tune.mp3"), "Gamma", "Tune", frames: 3000);
			var longCopy = await ScannedDeviceAsync("long");
			var organizer = MoManager.Instance.MusicOrganizer;

			var best = organizer.GetBestDuplicate("Gamma", "Tune", false);

			Assert.Equal(longCopy.Collection, best.Collection);
			// The long copy scores higher than the other copy, which is listed last.
			Assert.True(best.QualityScore > organizer.GetDuplicates("Gamma", "Tune", false).Last().QualityScore);
		}

		[Fact]
		public async Task DeletedFilesLeaveTheLibraryAndAHardDeleteAlsoTheDisk()
		{
			var device = await ScannedDeviceAsync("delete", ("Alpha", "Kept"), ("Alpha", "Gone"));
			// Sorted by path, Gone.mp3 is files[0] and Kept.mp3 is files[1].
			var files = MoManager.Instance.Data.GetFiles(device.Collection).OrderBy(f => f.Path).ToArray();
			var organizer = MoManager.Instance.MusicOrganizer;

			// A soft delete takes Kept out of the library and leaves it on disk; a hard delete
			// also removes Gone from disk.
			organizer.DeleteFiles(new[] { files[1] }, hardDelete: false, inBackground: true);
			organizer.DeleteFiles(new[] { files[0] }, hardDelete: true, inBackground: true);

			// Both deletes run in the background, so the test waits for both effects.
			await MoTestDevice.WaitUntil(() => !MoManager.Instance.Data.GetFiles(device.Collection).Any() && !File.Exists(files[0].Path));
			Assert.Empty(MoManager.Instance.Data.GetFiles(device.Collection));
			Assert.False(File.Exists(files[0].Path));
			Assert.True(File.Exists(files[1].Path));
		}

		[Fact]
		public async Task AFileDeletedFromTheLibraryLeavesEveryUserPlaylistThatHoldsItAlsoOneNotShownAndAfterARestart()
		{
			var device = await ScannedDeviceAsync("playlists", ("Alpha", "A"), ("Alpha", "B"));
			device.MbsId = device.Id;
			var files = MoManager.Instance.Data.GetFiles(device.Collection).OrderBy(f => f.Path).Cast<MediaFile>().ToArray();
			var mainVm = MoManager.Instance.MainVm;
			mainVm.PlaylistsTabVm.Initialize();
			mainVm.MiniPlayerVm.Initialize();
			var logic = MoManager.Instance.PlaylistsTabBusinessLogic;
			logic.Initialize();
			// The playlist holds both files before one of them is deleted.
			var road = logic.CreateNewPlaylist("Road Trip");
			logic.AddToPlaylist(road, files);
			var wrapper = logic.Vm.AllWrappers.First(w => w.PlaylistVm.Playlist == road);
			await MoTestDevice.WaitUntil(() => wrapper.PlaylistVm.MediaFiles.Count() == 2);
			// The clone is then the current playlist, and "Road Trip" is not shown.
			logic.Vm.Commands.Clone.Execute(wrapper);
			await MoTestDevice.WaitUntil(() => logic.MiniPlayerVm.UserPlaylists.All(p => p.MediaFiles.Count() == 2));

			// Not hard and not in the background, so the library change happens within this call.
			MoManager.Instance.MusicOrganizer.DeleteFiles(new[] { files[0] }, false, false);

			// A view that is not shown is rebuilt when it is shown again, so the entries are read.
			int[] Ids(PlaylistVm playlist) => ((UserPlaylist)playlist.Playlist).Entries.Select(e => e.LocalId).ToArray();
			// Every user playlist, the clone and the hidden "Road Trip" alike, must drop the
			// deleted file's entry.
			await MoTestDevice.WaitUntil(() => logic.Vm.UserPlaylists.All(p => Ids(p).Length == 1));
			Assert.All(logic.Vm.UserPlaylists, p => Assert.Equal(new[] { files[1].Id }, Ids(p)));
			// A fresh business logic reads the stored playlists as after a restart: both remain,
			// each holding only files[1].
			var again = new PlaylistsTabBusinessLogic(new PlaylistsTabVm(mainVm.DataVm, mainVm.DeviceConfigVm), new MiniPlayerVm(mainVm.DataVm, mainVm.DeviceConfigVm));
			again.Initialize();
			Assert.Equal(2, again.Vm.UserPlaylists.Count());
			Assert.All(again.Vm.UserPlaylists, p => Assert.Equal(new[] { files[1].Id }, Ids(p)));
		}

		[Fact]
		public async Task ASessionGetsAFallbackNameAndItsEndIsStoredByItsId()
		{
			var organizer = MoManager.Instance.MusicOrganizer;

			// An empty name falls back to "Unknown Session".
			var id = organizer.StartTormeraSession(SourceType.Mp3File, "");
			organizer.EndTormeraSession(id);
			// Ending an unknown id must pass without an exception.
			organizer.EndTormeraSession(-1);

			using (var store = new MoDb())
			{
				// The session is looked up by the id returned at the start.
				var session = (await store.Sessions.ToListAsync()).Single(s => s.Id == id);
				Assert.Equal("Unknown Session", session.Name);
				Assert.Equal(SourceType.Mp3File, session.SourceType);
				Assert.True(session.EndTime >= session.StartTime);
			}
		}

		[Fact]
		public async Task ATrackToCutIsHandedOnWithoutError()
		{
			var device = await ScannedDeviceAsync("cut", ("Alpha", "Cut"));

			MoManager.Instance.MusicOrganizer.CutTrack((MediaFile)MoManager.Instance.Data.GetFiles(device.Collection).Single());
		}

		[Fact]
		public async Task APcFileIsPlayedWhileItIsOnDisk()
		{
			var device = await ScannedDeviceAsync("play", ("Alpha", "Played"));
			var file = (MediaFile)MoManager.Instance.Data.GetFiles(device.Collection).Single();
			var organizer = MoManager.Instance.MusicOrganizer;

			// Play succeeds while the file exists and returns false once it is gone from disk.
			Assert.True(organizer.Play(file));
			File.Delete(file.Path);
			Assert.False(organizer.Play(file));
		}
	}
}
