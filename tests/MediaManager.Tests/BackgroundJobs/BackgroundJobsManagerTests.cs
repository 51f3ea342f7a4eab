/*
 * Drives the module's background jobs through MoManager.Instance and checks their effect on disk,
 * in the data and in the store. ScannedDeviceAsync builds each device from small MP3 files and
 * scans it before the test queues a job. The jobs run asynchronously, so every test polls with
 * MoTestDevice.WaitUntil until the entries settle before asserting. An entry's TemporaryStates
 * show that work on it is still pending, and most waits end when they are back to None. Stored
 * results are read either from the store's XML file after SaveChangesAndWait or through a new
 * MoDb.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using BelsaTra.Utils;
using MediaManager.BackgroundJobs;
using MediaManager.Data;
using MediaManager.EF;
using MediaManager.Model;
using MediaManager.Progress;
using MediaManager.Tests.Config;
using MediaManager.Tests.Scanning;
using Xunit;

namespace MediaManager.Tests.BackgroundJobs
{
	/// <summary>
	/// Copy, delete, tag and video edit jobs run by the module's background jobs
	/// (MoManager.Instance.BackgroundJobs, whose jobs read and change MoManager.Instance.Data) on
	/// local folder devices that were loaded and scanned as the module does it. A restart is a new
	/// MoData that loads the device from the store.
	/// </summary>
	[Collection(DataFolderCollection.Name)]
	public class BackgroundJobsManagerTests : MoTestDeviceTestBase
	{
		/// <summary>
		/// ToArray takes a new snapshot on each call, so a polling lambda sees entries that were
		/// added or removed since the last call, and Single or Length act on that snapshot.
		/// </summary>
		private static FileBase[] Files(Device device) => MoManager.Instance.Data.GetFiles(device.Collection).ToArray();

		/// <summary>
		/// Each title becomes "&lt;title&gt;.mp3" tagged with artist "Alpha" and that title. The
		/// device is loaded unwatched, and the scan finishes before the device is returned, so
		/// Files can read its entries at once.
		/// </summary>
		private async Task<Device> ScannedDeviceAsync(string name, params string[] titles)
		{
			var folder = Path.Combine(Folder, name);
			foreach (var title in titles)
			{
				TestMp3.Write(Path.Combine(folder, title + ".mp3"), "Alpha", title);
			}
			var device = await MoTestDevice.LoadAsync(folder, watch: false);
			await MoTestDevice.ScanAsync(device);
			return device;
		}

		[Fact]
		public async Task ACopyJobCopiesAFileIntoAFolderOfAnotherDeviceAndKeepsTheCopy()
		{
			var source = await ScannedDeviceAsync("source", "Song");
			var target = await ScannedDeviceAsync("target");
			var file = Files(source).Single();
			// No scan created this subfolder. The copy is expected at copies\Song.mp3, keeping the
			// source file's name.
			var targetFolder = Path.Combine(Folder, "target", "copies");

			MoManager.Instance.BackgroundJobs.CopyFiles(new[] { file }, target, targetFolder);

			// Waits for an entry with no temporary state. In the failed-copy test an entry is on
			// the target while it still carries CopiedFileEntry, so its mere presence does not
			// mean the copy is done.
			await MoTestDevice.WaitUntil(() => Files(target).Any(f => f.TemporaryStates == TemporaryStates.None));
			var copy = Assert.IsType<MediaFile>(Assert.Single(Files(target)));
			Assert.Equal(Path.Combine(targetFolder, "Song.mp3"), copy.Path);
			Assert.Equal(TemporaryStates.None, copy.TemporaryStates);
			// Checks that the bytes, the hash and the title read from the tags all match the
			// source.
			Assert.Equal(File.ReadAllBytes(file.Path), File.ReadAllBytes(copy.Path));
			Assert.Equal(file.Hash, copy.Hash);
			Assert.Equal("Song", copy.Title);
		}

		[Fact]
		public async Task ADeleteJobDeletesTheFileAndItsEntry()
		{
			var device = await ScannedDeviceAsync("music", "Song");
			var file = Files(device).Single();

			MoManager.Instance.BackgroundJobs.DeleteFiles(file);

			await MoTestDevice.WaitUntil(() => Files(device).Length == 0);
			Assert.Empty(Files(device));
			Assert.False(File.Exists(file.Path));
			// The removal reaches MediaFiles.xml only once the save has finished, so the save has
			// to come before the file is read.
			MoManager.Instance.Data.SaveChangesAndWait();
			Assert.DoesNotContain(file.Path, File.ReadAllText(Path.Combine(Folder, "Database", "MediaFiles.xml")));
		}

		[Fact]
		public async Task FilesOfTheSameNameGetTheirOwnPathsAndLeaveAnExistingFileAlone()
		{
			// Each of the three devices has a file at Song.mp3, and the target already has one in
			// the folder the copies go to.
			var one = await ScannedDeviceAsync("one", "Song");
			var two = await ScannedDeviceAsync("two", "Song");
			var target = await ScannedDeviceAsync("target", "Song");
			// Rewriting two's file with artist "Beta" after the scan makes its content differ from
			// one's and target's files, which stay identical to each other.
			TestMp3.Write(Files(two).Single().Path, "Beta", "Song");
			var sources = Files(one).Concat(Files(two)).Concat(Files(target)).ToArray();
			// Sorted base64 strings make the later comparison ignore order and paths. Here that is
			// two Alpha contents and one Beta content.
			var contents = sources.Select(f => Convert.ToBase64String(File.ReadAllBytes(f.Path))).OrderBy(c => c).ToArray();

			// Copies only one's and two's files. One's copy is byte-identical to the target's
			// existing file, yet it still has to land at a third path, and the existing file has
			// to stay unchanged.
			MoManager.Instance.BackgroundJobs.CopyFiles(sources.Take(2), target, Path.Combine(Folder, "target"));

			// Three settled entries are expected: the file that was already there plus the two
			// copies.
			await MoTestDevice.WaitUntil(() => Files(target).Count(f => f.TemporaryStates == TemporaryStates.None) == 3);
			Assert.Equal(3, Files(target).Select(f => f.Path).Distinct().Count());
			Assert.Equal(contents, Files(target).Select(f => Convert.ToBase64String(File.ReadAllBytes(f.Path))).OrderBy(c => c).ToArray());
		}

		[Fact]
		public async Task ACopyWhoseSourceIsGoneFailsAndItsEntryLeavesWhenTheJobsAreClosed()
		{
			var source = await ScannedDeviceAsync("source", "Song");
			var target = await ScannedDeviceAsync("target");
			var file = Files(source).Single();
			// The file is removed after the scan, so the entry still exists while its file is
			// gone.
			File.Delete(file.Path);

			MoManager.Instance.BackgroundJobs.CopyFiles(new[] { file }, target, Path.Combine(Folder, "target"));

			// The target gets an entry for the copy even though the copy cannot succeed.
			await MoTestDevice.WaitUntil(() => Files(target).Length == 1);
			var entry = Assert.Single(Files(target));
			// GetFileItem can return null until the job has taken the entry, hence the
			// null-conditional check.
			await MoTestDevice.WaitUntil(() => MoManager.Instance.BackgroundJobs.GetFileItem(entry)?.IsFinished == true);
			Assert.True(entry.TemporaryStates.HasFlag(TemporaryStates.CopiedFileEntry));
			Assert.Equal(FailReasons.MissingFile, MoManager.Instance.BackgroundJobs.GetFileItem(entry).FailReason);

			// Closing the jobs view model is what removes the failed copy's entry. No file is left
			// at that entry's path either.
			MoManager.Instance.BackgroundJobs.Vm.CloseCommand.Execute(null);

			await MoTestDevice.WaitUntil(() => Files(target).Length == 0);
			Assert.Empty(Files(target));
			Assert.False(File.Exists(entry.Path));
		}

		[Fact]
		public async Task WorkForADisabledDeviceIsStoredAndDoneOnceTheDeviceIsEnabled()
		{
			var device = await ScannedDeviceAsync("music", "Song");
			var enabled = await ScannedDeviceAsync("enabled", "Other");
			var file = Files(device).Single();
			// Disabled after the scan, so the device's file already has an entry.
			device.IsEnabled = false;

			// The pass that leaves the disabled device's file has run once the other file is gone.
			MoManager.Instance.BackgroundJobs.DeleteFiles(file, Files(enabled).Single());
			await MoTestDevice.WaitUntil(() => Files(enabled).Length == 0);

			Assert.Empty(Files(enabled));
			Assert.True(File.Exists(file.Path));
			// A new MoDb reads the store rather than the data in memory. The stored ToBeDeleted
			// state is what keeps the pending work for the disabled device.
			using (var store = new MoDb())
			{
				var stored = (await store.MediaFiles.ToListAsync()).Single(f => f.Id == file.Id);
				Assert.Equal(TemporaryStates.ToBeDeleted, stored.TemporaryStates);
			}

			device.IsEnabled = true;
			// Queues the stored pending entries again. Now that the device is enabled, its delete
			// runs.
			MoManager.Instance.BackgroundJobs.AddNewFiles(false);

			await MoTestDevice.WaitUntil(() => Files(device).Length == 0);
			Assert.Empty(Files(device));
			Assert.False(File.Exists(file.Path));
		}

		[Fact]
		public async Task TheVideoEditorCommandReplacesTheFileWithTheSavedVideoAndRescansIt()
		{
			// The clip is an MP3 written by TestMp3, and it is cast to MediaFile so its ScanTime
			// can be read.
			var clip = (MediaFile)Files(await ScannedDeviceAsync("videos", "Clip")).Single();
			var content = File.ReadAllBytes(clip.Path);
			var scanned = clip.ScanTime;
			// The editor callback does nothing here, so the file's bytes stay as they were and
			// must match content afterwards.
			VideoEditorHelper.Initialize(editor => { }, () => { });
			// The command takes the file's view model, which only appears some time after the
			// scan.
			await MoTestDevice.WaitUntil(() => MoManager.Instance.DataVm.GetVm(clip) != null);

			MoManager.Instance.MusicTabVm.Commands.VideoEditor.Execute(MoManager.Instance.DataVm.GetVm(clip));

			// A later ScanTime shows the rescan has run. The cleared states show the edit has
			// ended.
			await MoTestDevice.WaitUntil(() => clip.ScanTime > scanned && clip.TemporaryStates == TemporaryStates.None);
			Assert.True(clip.ScanTime > scanned);
			Assert.Equal(TemporaryStates.None, clip.TemporaryStates);
			Assert.Equal(content, File.ReadAllBytes(clip.Path));
		}

		[Fact]
		public async Task AnEditedVideoWithoutTagsThatReplacesTheFileGetsTheFileTags()
		{
			var clip = (MediaFile)Files(await ScannedDeviceAsync("videos", "Clip")).Single();
			var scanned = clip.ScanTime;
			// The editor's output has no tags: the file is written without them while the editor is open.
			VideoEditorHelper.Initialize(editor => TestMp3.Write(clip.Path, tag => { }), () => { });
			await MoTestDevice.WaitUntil(() => MoManager.Instance.DataVm.GetVm(clip) != null);

			MoManager.Instance.MusicTabVm.Commands.VideoEditor.Execute(MoManager.Instance.DataVm.GetVm(clip));

			await MoTestDevice.WaitUntil(() => clip.ScanTime > scanned && clip.TemporaryStates == TemporaryStates.None);
			// "Alpha" is the artist that ScannedDeviceAsync wrote before the editor removed the
			// tags.
			Assert.Equal("Alpha", clip.Artist);
		}

		[Fact]
		public async Task ATagJobRunsWhileAnEditWaitsForItsSaveAndTheEditEndsWithTheSave()
		{
			// Ordering by title makes files[0] "Clip" and files[1] "Song".
			var files = Files(await ScannedDeviceAsync("music", "Clip", "Song")).Cast<MediaFile>().OrderBy(f => f.Title).ToArray();
			var editor = new VideoEditorBusinessLogic(files[0].Path, null);
			MoManager.Instance.BackgroundJobs.EditVideo(files[0], editor);
			// The edit stays open until editor.Stop. Waiting for its item makes sure the edit is
			// queued before the tag job starts.
			await MoTestDevice.WaitUntil(() => MoManager.Instance.BackgroundJobs.GetFileItem(files[0]) != null);

			MoManager.Instance.BackgroundJobs.SaveTags(files[1]);

			// The tag job completes while the edit is still open.
			await MoTestDevice.WaitUntil(() => files[1].TemporaryStates == TemporaryStates.None);
			Assert.Equal(FileStates.Success, MoManager.Instance.BackgroundJobs.GetFileItem(files[1]).State);
			// Stopping the editor ends the edit, and its item then succeeds.
			editor.Stop();
			await MoTestDevice.WaitUntil(() => files[0].TemporaryStates == TemporaryStates.None);
			Assert.Equal(FileStates.Success, MoManager.Instance.BackgroundJobs.GetFileItem(files[0]).State);
		}

		[Fact]
		public async Task EditAndRescanStatesLeftByAnEndedProcessAreGoneAfterARestart()
		{
			var device = await ScannedDeviceAsync("music", "Clip");
			var file = Files(device).Single();
			// Saving both states mimics a process that ended in the middle of an edit and a
			// rescan.
			MoManager.Instance.BackgroundJobs.AddTempState(file, TemporaryStates.ToBeEdited | TemporaryStates.Rescanning);
			MoManager.Instance.Data.SaveChangesAndWait();

			// A new Device object with the same Id, name, type and folder stands for the device as
			// a restarted program would see it.
			var restarted = new Device { Id = device.Id, Name = device.Name, Type = device.Type, AudioBaseFolder = device.AudioBaseFolder };
			// The fresh MoData loads the basic data first and then the full data, and saves, just
			// as a restarted program would.
			var data = new MoData();
			await data.LoadBasicAsync(new[] { restarted });
			await data.LoadAsync(new[] { restarted }, new ProgressCollection());
			data.SaveChangesAndWait();

			// The states must be cleared both in the loaded data and in the store.
			Assert.Equal(TemporaryStates.None, data.GetFiles(restarted.Collection).Single().TemporaryStates);
			using (var store = new MoDb())
			{
				Assert.Equal(TemporaryStates.None, (await store.MediaFiles.ToListAsync()).Single(f => f.Id == file.Id).TemporaryStates);
			}
		}
	}
}
