/*
 * Scans MP3 files from a local test folder into the module, fetches their file view models, and
 * runs the Music tab export commands on them. ExportToFolderAsync answers the folder picker
 * through a temporary messenger registration. It finds the started export by comparing
 * ProgressVm.CurrentProgress before and after Execute, so a call that starts no export yields null
 * progress. The tests check the copied names and bytes, which folder the picker is offered next,
 * and that the player exports leave the progress untouched.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Messaging;
using MediaManager.Model;
using MediaManager.Progress;
using MediaManager.Tests.Config;
using MediaManager.Tests.Scanning;
using MediaManager.Utils;
using MediaManager.ViewModel;
using Xunit;

namespace MediaManager.Tests.ViewModel
{
	/// <summary>
	/// The export commands of the Music tab run on the view models of scanned files, as the screen
	/// hands them the selection. The folder is picked by whoever answers the BrowseFolderMessage
	/// (the view in the program, the test here); the players are looked up in the registry.
	/// </summary>
	[Collection(DataFolderCollection.Name)]
	public class ExportCommandsTests : MoTestDeviceTestBase
	{
		private static ProgressVm Progress => MoManager.Instance.MainVm.ProgressVm;

		/// <summary>
		/// Each relative path gets an MP3 with artist Alpha. The wait lets every scanned file get
		/// its view model before the cast below.
		/// </summary>
		private async Task<FileVm[]> ScanAsync(params string[] relativePaths)
		{
			var folder = Path.Combine(Folder, "music");
			foreach (var relativePath in relativePaths)
			{
				TestMp3.Write(Path.Combine(folder, relativePath), "Alpha", relativePath);
			}
			var device = await MoTestDevice.LoadAsync(folder, watch: false);
			await MoTestDevice.ScanAsync(device);
			var files = MoManager.Instance.Data.GetFiles(device.Collection).ToArray();
			await MoTestDevice.WaitUntil(() => files.All(f => MoManager.Instance.DataVm.GetVm(f) != null));
			return files.Select(f => (FileVm)MoManager.Instance.DataVm.GetVm(f)).ToArray();
		}

		/// <summary>
		/// Runs the export with the folder picker answering <paramref name="answer"/>; returns the
		/// proposed folder and the export's progress once finished, or null when none started.
		/// </summary>
		private static async Task<(string Proposed, CounterProgressItem Progress)> ExportToFolderAsync(object selection, string answer)
		{
			string proposed = null;
			// A fresh object as recipient lets the finally block remove only this handler, so a
			// later export in the same test is not answered by a stale picker answer.
			var recipient = new object();
			Messenger.Default.Register<BrowseFolderMessage>(recipient, m =>
			{
				// Records the folder the command proposes before replacing it with the answer; a
				// null answer acts as a cancelled picker.
				proposed = m.FolderPath;
				m.FolderPath = answer;
			});
			try
			{
				var before = Progress.CurrentProgress;
				MoManager.Instance.MusicTabVm.Commands.ExportToFolder.Execute(selection);
				// If Execute set no new progress item, no export started and progress stays null,
				// so the wait below ends at once through ?? true.
				var progress = Progress.CurrentProgress == before ? null : (CounterProgressItem)Progress.CurrentProgress;
				await MoTestDevice.WaitUntil(() => progress?.IsFinished ?? true);
				return (proposed, progress);
			}
			finally
			{
				Messenger.Default.Unregister(recipient);
			}
		}

		private static string[] Contents(params string[] paths)
		{
			// Sorted Base64 strings of the file bytes make the comparison ignore which source
			// landed under which target name.
			return paths.Select(p => Convert.ToBase64String(File.ReadAllBytes(p))).OrderBy(c => c).ToArray();
		}

		[Fact]
		public async Task ExportToFolderCopiesTheFilesIntoThePickedFolderUnderFreeNames()
		{
			var files = await ScanAsync(Path.Combine("a", "Song.mp3"), Path.Combine("b", "Song.mp3"));
			var target = Directory.CreateDirectory(Path.Combine(Folder, "export")).FullName;

			var (_, progress) = await ExportToFolderAsync(files, target);

			Assert.True(progress.IsFinished);
			Assert.Equal(2, progress.Count);
			// Both sources are named Song.mp3 (from folders a and b), so the second copy is
			// renamed Song_1.mp3.
			Assert.Equal(new[] { "Song.mp3", "Song_1.mp3" }, Directory.GetFiles(target).Select(Path.GetFileName).OrderBy(n => n));
			Assert.Equal(Contents(files.Select(f => f.Entity.Path).ToArray()), Contents(Directory.GetFiles(target)));
		}

		[Fact]
		public async Task OnlyAnExistingPickedFolderIsExportedToAndProposedNextTimeAndAFailedCopyStillFinishesTheProgress()
		{
			var files = await ScanAsync("Song.mp3", "Gone.mp3");
			var song = files.Single(f => f.Entity.Path.EndsWith("Song.mp3"));
			var gone = files.Single(f => f.Entity.Path.EndsWith("Gone.mp3"));
			var target = Directory.CreateDirectory(Path.Combine(Folder, "export")).FullName;
			var missing = Path.Combine(Folder, "missing");
			// This first export puts Song.mp3 into target, so the later export to target writes
			// Song_1.mp3, and target is the folder the picker is offered afterwards.
			await ExportToFolderAsync(song, target);

			var cancelled = await ExportToFolderAsync(song, null);
			var toMissing = await ExportToFolderAsync(song, missing);
			var next = await ExportToFolderAsync(song, target);

			Assert.Equal(target, cancelled.Proposed);
			Assert.Null(cancelled.Progress);
			// Picking a folder that does not exist starts no export and does not create the
			// folder.
			Assert.Null(toMissing.Progress);
			Assert.False(Directory.Exists(missing));
			Assert.Equal(target, next.Proposed);
			Assert.Equal(new[] { "Song.mp3", "Song_1.mp3" }, Directory.GetFiles(target).Select(Path.GetFileName).OrderBy(n => n));

			// Deleting the scanned file after the scan makes its copy fail; the progress must
			// still finish, with Count 0.
			File.Delete(gone.Entity.Path);
			var failed = await ExportToFolderAsync(gone, target);
			Assert.True(failed.Progress.IsFinished);
			Assert.Equal(0, failed.Progress.Count);
			Assert.False(File.Exists(Path.Combine(target, "Gone.mp3")));
		}

		[Fact]
		public async Task WithoutAnInstalledPlayerThePlayerExportsStartNoExport()
		{
			var files = await ScanAsync("Song.mp3");
			// No player is registered on a machine that runs the tests; else the exports would start it.
			Assert.False(PlayerAppHelper.IsWinampAvailable(out _) || PlayerAppHelper.IsVlcAvailable(out _) || PlayerAppHelper.IsWmpAvailable(out _));
			var commands = MoManager.Instance.MusicTabVm.Commands;
			var before = Progress.CurrentProgress;

			commands.ExportToWinamp.Execute(files);
			commands.ExportToVlc.Execute(files);
			commands.ExportToWmp.Execute(files);

			// The same reference means none of the three player commands replaced the current
			// progress item.
			Assert.Same(before, Progress.CurrentProgress);
		}
	}
}
