using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MediaManager.Model;
using MediaManager.Progress;
using MediaManager.Scanning;
using MediaManager.Tests.Config;
using Xunit;

namespace MediaManager.Tests.Scanning
{
	/// <summary>
	/// A device on a local folder is loaded and scanned the way the module does it when it starts
	/// (MoManager.LoadAndScanDevicesCoreAsync): its collection is loaded into the module's data, then
	/// the scanning manager scans it. The scanner reads tags and removes files through
	/// MoManager.Instance, so these tests use the module's instance.
	/// </summary>
	[Collection(DataFolderCollection.Name)]
	public class DeviceScannerTests : MoTestDeviceTestBase
	{
		private string Music => Path.Combine(Folder, "music");

		[Fact]
		public async Task ARescanFindsNewChangedAndRemovedFiles()
		{
			TestMp3.Write(Path.Combine(Music, "a.mp3"), "Alpha", "First Song");
			TestMp3.Write(Path.Combine(Music, "b.mp3"), "Beta", "Second Song");
			var device = await MoTestDevice.LoadAsync(Music, watch: false);

			await MoTestDevice.ScanAsync(device);
			Assert.Equal(new[] { "First Song", "Second Song" }, MoTestDevice.Titles(device));

			File.Delete(Path.Combine(Music, "a.mp3"));
			TestMp3.Write(Path.Combine(Music, "b.mp3"), "Beta", "Changed Song");
			TestMp3.Write(Path.Combine(Music, "c.mp3"), "Gamma", "Third Song");
			await MoTestDevice.ScanAsync(device);

			await MoTestDevice.WaitUntil(() => MoTestDevice.Titles(device).Length == 2);
			Assert.Equal(new[] { "Changed Song", "Third Song" }, MoTestDevice.Titles(device));
		}

		[Fact]
		public async Task AScannedDeviceIsWatchedForNewChangedAndDeletedFiles()
		{
			TestMp3.Write(Path.Combine(Music, "a.mp3"), "Alpha", "First Song");
			TestMp3.Write(Path.Combine(Music, "b.mp3"), "Beta", "Second Song");
			var device = await MoTestDevice.LoadAsync(Music);
			await MoTestDevice.ScanAsync(device);

			File.Delete(Path.Combine(Music, "a.mp3"));
			TestMp3.Write(Path.Combine(Music, "b.mp3"), "Beta", "Changed Song");
			TestMp3.Write(Path.Combine(Music, "c.mp3"), "Gamma", "Third Song");

			await MoTestDevice.WaitUntil(() => MoTestDevice.Titles(device).SequenceEqual(new[] { "Changed Song", "Third Song" }));
			Assert.Equal(new[] { "Changed Song", "Third Song" }, MoTestDevice.Titles(device));
		}

		[Fact]
		public async Task AFileThatLooksUnchangedSinceItsScanIsOnlyReadAgainByAFullScan()
		{
			var path = Path.Combine(Music, "a.mp3");
			TestMp3.Write(path, "Alpha", "First Song");
			var device = await MoTestDevice.LoadAsync(Music, watch: false);
			await MoTestDevice.ScanAsync(device);

			TestMp3.Write(path, "Alpha", "Retagged Song");
			File.SetLastWriteTimeUtc(path, DateTime.UtcNow.AddDays(-1));

			await MoTestDevice.ScanAsync(device);
			Assert.Equal(new[] { "First Song" }, MoTestDevice.Titles(device));

			await MoTestDevice.ScanAsync(device, scanAllFiles: true);
			Assert.Equal(new[] { "Retagged Song" }, MoTestDevice.Titles(device));
		}

		[Fact]
		public async Task GoneFilesStayWhenTheDeviceKeepsOldFilesOrTheyAreBeingProcessed()
		{
			var keeping = Path.Combine(Folder, "keeping");
			TestMp3.Write(Path.Combine(keeping, "a.mp3"), "Alpha", "Kept Song");
			var keepingDevice = await MoTestDevice.LoadAsync(keeping, watch: false, removeOldFiles: false);
			await MoTestDevice.ScanAsync(keepingDevice);

			TestMp3.Write(Path.Combine(Music, "a.mp3"), "Alpha", "Processed Song");
			TestMp3.Write(Path.Combine(Music, "b.mp3"), "Beta", "Removed Song");
			var device = await MoTestDevice.LoadAsync(Music, watch: false);
			await MoTestDevice.ScanAsync(device);
			MoManager.Instance.Data.GetFiles(device.Collection).Single(f => f.Path.EndsWith("a.mp3")).TemporaryStates |= TemporaryStates.Processing;

			File.Delete(Path.Combine(keeping, "a.mp3"));
			File.Delete(Path.Combine(Music, "a.mp3"));
			File.Delete(Path.Combine(Music, "b.mp3"));
			await MoTestDevice.ScanAsync(keepingDevice);
			await MoTestDevice.ScanAsync(device);

			await MoTestDevice.WaitUntil(() => MoTestDevice.Titles(device).Length == 1);
			Assert.Equal(new[] { "Processed Song" }, MoTestDevice.Titles(device));
			Assert.Equal(new[] { "Kept Song" }, MoTestDevice.Titles(keepingDevice));
		}

		[Fact]
		public async Task FilesWithoutTagsBecomeOtherFilesOrAreTitledAfterTheirName()
		{
			Directory.CreateDirectory(Music);
			File.WriteAllBytes(Path.Combine(Music, "empty.mp3"), new byte[0]);
			File.WriteAllText(Path.Combine(Music, "notes.txt"), "not music");
			TestMp3.Write(Path.Combine(Music, "track01.mp3"), "Alpha", null);
			var device = await MoTestDevice.LoadAsync(Music, watch: false);

			await MoTestDevice.ScanAsync(device);

			var files = MoManager.Instance.Data.GetFiles(device.Collection).ToDictionary(f => Path.GetFileName(f.Path));
			Assert.IsType<OtherFile>(files["empty.mp3"]);
			Assert.IsType<OtherFile>(files["notes.txt"]);
			Assert.Equal("track01", Assert.IsType<MediaFile>(files["track01.mp3"]).Title);
		}

		[Fact]
		public async Task AfterAStoppedLoadAFileIsFoundUnderItsNewPath()
		{
			var song = await MoTestDevice.ScannedSongAsync(Music);
			var stopped = new ProgressCollection();
			stopped.CancellationTokenSource.Cancel();
			await Assert.ThrowsAnyAsync<OperationCanceledException>(() => MoManager.Instance.Data.LoadAsync(new[] { song.Device }, stopped));

			var newPath = Path.Combine(Music, "Renamed.mp3");
			song.Path = newPath;

			Assert.Same(song, MoManager.Instance.Data.GetFile(song.Collection, newPath));
		}

	}

	/// <summary>
	/// Tests that load devices through MoTestDevice clean them up before their folder is removed.
	/// </summary>
	public abstract class MoTestDeviceTestBase : DataFolderTestBase, IDisposable
	{
		public new void Dispose()
		{
			MoTestDevice.CleanUp(() => base.Dispose());
		}
	}

	/// <summary>
	/// Local folder devices in the module's data, loaded and scanned as the module does it.
	/// </summary>
	internal static class MoTestDevice
	{
		private static readonly List<Device> devices = new List<Device>();

		/// <summary>
		/// Loads a new device on the folder.
		/// </summary>
		public static Task<Device> LoadAsync(string folder, bool watch = true, bool removeOldFiles = true)
		{
			Directory.CreateDirectory(folder);
			var id = "Test-" + Guid.NewGuid().ToString("N");
			return LoadAsync(new Device { Id = id, Name = id, Type = DeviceTypes.Fix, AudioBaseFolder = new RootDirectory(folder), RemoveOldFiles = removeOldFiles }, watch);
		}

		/// <summary>
		/// Loads the device as MoManager.LoadAndScanDevicesCoreAsync does, which also starts the
		/// background jobs. Without watch the device's scanner starts no watcher.
		/// </summary>
		public static async Task<Device> LoadAsync(Device device, bool watch)
		{
			var mo = MoManager.Instance;
			await mo.Data.LoadBasicAsync(new[] { device });
			await mo.Data.LoadAsync(new[] { device }, new ProgressCollection());
			mo.BackgroundJobs.AddFilesFromDevices(new[] { device });
			((DeviceScanner)mo.ScanningManager.GetDeviceScanner(device)).UseWatcher = watch;
			lock (devices)
			{
				devices.Add(device);
			}
			return device;
		}

		public static Task ScanAsync(Device device, bool scanAllFiles = false)
		{
			return MoManager.Instance.ScanningManager.ScanDevicesCoreAsync(new[] { device }, false, scanAllFiles, new ProgressCollection());
		}

		/// <summary>
		/// A device on the folder with one song of Alpha, loaded and scanned; gives the song's file.
		/// </summary>
		public static async Task<MediaFile> ScannedSongAsync(string folder)
		{
			TestMp3.Write(Path.Combine(folder, "Song.mp3"), "Alpha", "Song");
			var device = await LoadAsync(folder, watch: false);
			await ScanAsync(device);
			return (MediaFile)MoManager.Instance.Data.GetFiles(device.Collection).Single();
		}

		public static string[] Titles(Device device)
		{
			return MoManager.Instance.Data.GetFiles(device.Collection).OfType<MediaFile>().Select(f => f.Title).OrderBy(t => t).ToArray();
		}

		/// <summary>
		/// Waits up to 30 s for what a job or a view signals. Lists that the module changes from
		/// another thread while the test reads them can throw, so a failed read counts as not yet.
		/// </summary>
		public static async Task WaitUntil(Func<bool> condition)
		{
			for (int i = 0; i < 1500; i++)
			{
				try
				{
					if (condition())
						return;
				}
				catch (Exception)
				{
				}
				await Task.Delay(20);
			}
		}

		/// <summary>
		/// Stops the watchers of the devices and stores what is left, so nothing is written into
		/// the data folder of a later test, then removes the test's folder. The removal is tried
		/// again while a store that got the last update message is still writing into it.
		/// </summary>
		public static void CleanUp(Action removeFolder)
		{
			lock (devices)
			{
				devices.ForEach(d => (MoManager.Instance.ScanningManager.GetDeviceScanner(d) as IDisposable)?.Dispose());
				devices.Clear();
			}
			MoManager.Instance.Data.SaveChangesAndWait();

			for (int i = 0; ; i++)
			{
				try
				{
					removeFolder();
					return;
				}
				catch (IOException) when (i < 20)
				{
					Thread.Sleep(100);
				}
			}
		}
	}
}
