/*
 * Tests the reorder and duplicate commands of the Music tab. ScannedTracksAsync writes Song.mp3
 * into subfolders a, b and c plus Other.mp3 at the top, scans with the rule "Artist - Title",
 * waits until the tab shows two tracks carrying four files and returns the track with duplicates
 * and the one without. Paths lists the device's file paths in order for before-and-after checks.
 * The ReorganiseFiles feature sits on a static validator shared across tests, so it is switched on
 * only inside try blocks and off again in finally.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ManagedInterfaces;
using MediaManager.Model;
using MediaManager.Tests.Config;
using MediaManager.Tests.Scanning;
using MediaManager.ViewModel;
using TormeraComponents;
using Xunit;

namespace MediaManager.Tests.ViewModel
{
	/// <summary>
	/// The reorder and duplicates commands of the Music tab run on the tracks the initialized tab
	/// shows for a scanned local folder device: three versions of one song and one other song. The
	/// artist carries the test's own id, as files of other tests stay in the module's data and
	/// would join the songs. The host's reorganize dialog answers Cancel.
	/// </summary>
	[Collection(DataFolderCollection.Name)]
	public class ReorderAndDuplicatesCommandsTests : MoTestDeviceTestBase
	{
		private static CommandsCenterBase Commands => MoManager.Instance.MusicTabVm.Commands;

		private readonly string artist = "Alpha " + Guid.NewGuid().ToString("N").Substring(0, 8);

		private string Music => Path.Combine(Folder, "music");

		/// <summary>
		/// Set by ScannedTracksAsync; Paths reads it, so Paths works only after that call.
		/// </summary>
		private Device device;

		private async Task<(MediaTrack song, MediaTrack other)> ScannedTracksAsync()
		{
			foreach (var subfolder in new[] { "a", "b", "c" })
			{
				TestMp3.Write(Path.Combine(Music, subfolder, "Song.mp3"), artist, "Song");
			}
			TestMp3.Write(Path.Combine(Music, "Other.mp3"), artist, "Other");
			var tab = MoManager.Instance.MusicTabVm;
			tab.Initialize();
			device = await MoTestDevice.LoadAsync(Music, watch: false);
			// Set before the scan; with it the versions are expected at the top of the music
			// folder under names starting "<artist> - Song".
			device.MusicSimpleRuleName = "Artist - Title";
			await MoTestDevice.ScanAsync(device);
			// Filtered by this test's artist, since tracks from other tests' files can be visible
			// too.
			MediaTrack[] Tracks() => tab.GetVisibleTracks().OfType<MediaTrack>().Where(t => t.MediaFile.Entity.Artist == artist).ToArray();
			// Both counts are awaited: two tracks and 3 + 1 = 4 files, so the duplicates have
			// joined the song.
			await MoTestDevice.WaitUntil(() => Tracks().Length == 2 && Tracks().Sum(t => t.TrackItem.MediaFiles.Count) == 4);
			var tracks = Tracks();
			return (tracks.Single(t => t.WithDuplicates), tracks.Single(t => !t.WithDuplicates));
		}

		private string[] Paths()
		{
			return MoManager.Instance.Data.GetFiles(device.Collection).Select(f => f.Path).OrderBy(p => p).ToArray();
		}

		[Fact]
		public async Task ReorderAllMovesEveryVersionOfTheSelectedSongAfterTheDeviceRule()
		{
			var (song, other) = await ScannedTracksAsync();
			TormeraKernelBase.FeaturesValidator.Allow(EnumTormeraFeatures.ReorganiseFiles);
			try
			{
				// Only the song is passed; Other.mp3 must keep its path.
				Commands.ReorderAll.Execute(song);

				var versions = song.TrackItem.MediaFiles.Select(f => f.Entity).ToList();
				// The moves are polled until every version sits directly in the music folder.
				await MoTestDevice.WaitUntil(() => versions.All(f => Path.GetDirectoryName(f.Path) == Music));
				// StartsWith, not Equal, as three files in one folder cannot share one name; three
				// distinct existing paths show that none overwrote another.
				Assert.All(versions, f => Assert.StartsWith(Path.Combine(Music, artist + " - Song"), f.Path));
				Assert.Equal(3, versions.Select(f => f.Path).Distinct().Count(File.Exists));
				Assert.Equal(Path.Combine(Music, "Other.mp3"), other.MediaFile.Entity.Path);
				Assert.Empty(Directory.GetFiles(Path.Combine(Music, "a")));
			}
			finally
			{
				TormeraKernelBase.FeaturesValidator.Allow(EnumTormeraFeatures.ReorganiseFiles, false);
			}
		}

		[Fact]
		public async Task NothingIsReorderedWithoutTheFeatureOrWhenTheReorganizeDialogIsCancelled()
		{
			var (song, other) = await ScannedTracksAsync();
			var before = Paths();

			// Without the feature ReorderAll changes nothing; with it, Reorder reaches the
			// reorganize dialog, which answers Cancel.
			Commands.ReorderAll.Execute(new[] { song, other });
			TormeraKernelBase.FeaturesValidator.Allow(EnumTormeraFeatures.ReorganiseFiles);
			try
			{
				Commands.Reorder.Execute(new[] { song, other });
			}
			finally
			{
				TormeraKernelBase.FeaturesValidator.Allow(EnumTormeraFeatures.ReorganiseFiles, false);
			}

			// A reorder is queued by the state the command sets at once; no file has it.
			Assert.All(MoManager.Instance.Data.GetFiles(device.Collection), f => Assert.False(f.TemporaryStates.HasFlag(TemporaryStates.ToBeReordered)));
			Assert.Equal(before, Paths());
		}

		[Fact]
		public async Task HiddenDuplicatesAreAllVersionsButTheShownOneAndDeletingThemKeepsOnlyThatOne()
		{
			var (song, other) = await ScannedTracksAsync();
			var main = song.TrackItem.MainFile.Entity;
			// The two versions that are not shown as the song's main file.
			var hidden = song.TrackItem.MediaFiles.Select(f => f.Entity).Where(f => f != main).ToList();
			// A track without duplicates offers no hiding, yet a mixed selection below still hides
			// the song's versions.
			Assert.False(Commands.HideDuplicates.CanExecute(other));

			Commands.HideDuplicates.Execute(new[] { song, other });
			Assert.True(main.IsDuplicateVisible);
			Assert.All(hidden, f => Assert.False(f.IsDuplicateVisible));
			// Showing makes every version visible; hiding again leaves targets for the delete.
			Commands.ShowDuplicates.Execute(song);
			Assert.All(song.TrackItem.MediaFiles, f => Assert.True(f.Entity.IsDuplicateVisible));
			Commands.HideDuplicates.Execute(song);

			// Only the hidden versions are deleted; Other has none and stays.
			Commands.DeleteInvisibleDuplicates.Execute(new[] { song, other });

			var kept = new[] { main.Path, other.MediaFile.Entity.Path }.OrderBy(p => p).ToArray();
			// Waits for both the data and the disk to reflect the delete.
			await MoTestDevice.WaitUntil(() => Paths().SequenceEqual(kept) && !hidden.Any(f => File.Exists(f.Path)));
			Assert.Equal(kept, Paths());
			Assert.All(hidden, f => Assert.False(File.Exists(f.Path)));
			Assert.True(File.Exists(main.Path));
		}

		[Fact]
		public async Task InDuplicatesModeOnlyKeepThisVersionDeletesEveryOtherVersionOfTheSong()
		{
			var (song, other) = await ScannedTracksAsync();
			var item = song.TrackItem;
			// On a track without duplicates the mode does not start.
			Commands.EnterDuplicatesMode.Execute(other);
			Assert.False(other.TrackItem.IsInEditDuplicatesMode);
			Commands.EnterDuplicatesMode.Execute(song);
			Assert.True(item.IsInEditDuplicatesMode);
			Assert.False(Commands.OnlyKeepThisVersion.CanExecute(other));

			// The exact type picks the version rows among the items edit mode adds; the last one
			// is not the main file, as asserted.
			var keep = item.Tracks.Where(t => t.GetType() == typeof(MediaTrack)).Last();
			Assert.NotSame(item.MainFile, keep.MediaFile);
			Commands.OnlyKeepThisVersion.Execute(keep);
			Commands.ExitDuplicatesMode.Execute(null);
			Assert.False(item.IsInEditDuplicatesMode);

			var kept = new[] { keep.MediaFile.Entity.Path, other.MediaFile.Entity.Path }.OrderBy(p => p).ToArray();
			await MoTestDevice.WaitUntil(() => Paths().SequenceEqual(kept));
			Assert.Equal(kept, Paths());
			// A single Song.mp3 remains anywhere under the music folder.
			Assert.Equal(new[] { "Song.mp3" }, Directory.GetFiles(Music, "Song.mp3", SearchOption.AllDirectories).Select(Path.GetFileName));
		}
	}
}
