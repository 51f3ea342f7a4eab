/*
 * Tests the download and upload synchronizers for files on a player device whose IO is PlayerIO.
 * Its files are plain files in the data folder, but the IO offers no write stream, so saved tags
 * go to a temp copy that UploadStream then writes back over the file. After tags are saved, the
 * temp copy and the file hold the same bytes, and the file's stored hash matches the new content.
 * GetDownloader hands out the same downloader again while it runs or after it has finished, but a
 * new one after a failure.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using MediaManager.Config;
using MediaManager.IO;
using MediaManager.Model;
using MediaManager.Tagging;
using MediaManager.Tests.Config;
using MediaManager.Tests.Scanning;
using MediaManager.Utils;
using Xunit;

namespace MediaManager.Tests.IO
{
	/// <summary>
	/// The synchronizers that copy a file of a device without local paths into the temp folder and
	/// back, as the module's file download manager and tags analyzer start them. The device is a
	/// portable player kept in a local folder that gives no local path and takes no write streams.
	/// </summary>
	[Collection(DataFolderCollection.Name)]
	public class MoFileSynchronizerTests : DataFolderTestBase
	{
		private readonly Collection collection;

		public MoFileSynchronizerTests()
		{
			// The GUID id keeps temp file names apart between runs, because TempPath builds them
			// from the device id and the file id.
			var device = new Device { Id = "Player-" + Guid.NewGuid().ToString("N"), Name = "Player", Type = DeviceTypes.Wpd };
			// The factory is swapped only for the type check and restored in finally, so other
			// tests see the previous factory even if the assertion fails.
			var factory = DeviceIO.Factory;
			DeviceIO.Factory = new PlayerIOFactory();
			try
			{
				Assert.IsType<PlayerIO>(device.IO);
			}
			finally
			{
				DeviceIO.Factory = factory;
			}
			collection = new Collection { Device = device };
		}

		private MediaFile PlayerFile(string name, int id)
		{
			var path = Path.Combine(Folder, "player", name);
			TestMp3.Write(path, "Old Artist", "Old Title");
			// Size is taken from the real file; the download copies against this value, as the
			// running-download test shows when it raises it.
			return new MediaFile { Id = id, Collection = collection, Path = path, Size = new FileInfo(path).Length };
		}

		private static string TempPath(MediaFile file)
		{
			// The temp copy's name is device id, dash, file id and .mp3 in the configured temp
			// folder, e.g. "<device id>-7.mp3" for id 7.
			return Path.Combine(MoSettings.Instance.TempFilesFolder, $"{file.Collection.DeviceId}-{file.Id}.mp3");
		}

		[Fact]
		public void TagsOfAFileOnAPlayerAreSavedByDownloadingItTaggingTheCopyAndUploadingIt()
		{
			var file = PlayerFile("a.mp3", 7);

			// The player's IO cannot write in place, so saving downloads the file, tags the temp
			// copy and uploads it back.
			MoManager.Instance.TagsAnalyzer.SaveTags(file, new TagsCollection { Artist = "New Artist", PureTitle = "New Title" });

			using (var tagged = TagLib.File.Create(file.Path))
			{
				Assert.Equal("New Artist", tagged.Tag.JoinedPerformers);
				Assert.Equal("New Title", tagged.Tag.Title);
			}
			// The uploaded file holds exactly the bytes of the tagged temp copy.
			Assert.Equal(File.ReadAllBytes(TempPath(file)), File.ReadAllBytes(file.Path));
			// The stored hash is recomputed from the uploaded content.
			Assert.Equal(FileUtils.BuildFileHash(file.Path), file.Hash);
		}

		[Fact]
		public void AFailedDownloadIsNotFinishedNorServedAgainWhileAFinishedOneIs()
		{
			var file = PlayerFile("b.mp3", 8);
			var content = File.ReadAllBytes(file.Path);
			// With the source gone, the first download must fail.
			File.Delete(file.Path);
			var failed = file.GetDownloader();
			var finishedCount = 0;
			failed.Finished += (s, e) => finishedCount++;

			Assert.ThrowsAny<Exception>(() => failed.SynchronizeNow());

			// A failed download raises no Finished and leaves no temp file behind.
			Assert.Equal(0, finishedCount);
			Assert.False(File.Exists(TempPath(file)));

			File.WriteAllBytes(file.Path, content);
			var downloader = file.GetDownloader();
			// After the failure a new downloader is made instead of the failed one being served
			// again.
			Assert.NotSame(failed, downloader);
			downloader.Finished += (s, e) => finishedCount++;

			downloader.SynchronizeNow();

			Assert.Equal(1, finishedCount);
			// A finished download reports progress 1, holds the source bytes and is handed out
			// again.
			Assert.Equal(1d, downloader.Progress);
			Assert.Equal(content, File.ReadAllBytes(downloader.LocalPath));
			Assert.Same(downloader, file.GetDownloader());
		}

		[Fact]
		public async Task ADownloadStillRunningIsHandedOutAgain()
		{
			var file = PlayerFile("c.mp3", 9);
			// The player reports more bytes than it holds yet, so the copy waits for the rest.
			file.Size += 1000;
			var downloader = file.GetDownloader();

			// Start runs the copy in the background; it stays running because the reported size is
			// larger than the file.
			downloader.Start();
			await MoTestDevice.WaitUntil(() => downloader.IsRunning);

			Assert.True(downloader.IsRunning);
			// A running download is handed out again instead of being replaced.
			Assert.Same(downloader, file.GetDownloader());
		}

		[Fact]
		public async Task TwoDownloadsStartedAtOnceBothSucceed()
		{
			var files = new[] { PlayerFile("d.mp3", 10), PlayerFile("e.mp3", 11) };

			// Both downloads run on the thread pool at once; each is for a different file, so they
			// must not get in each other's way.
			var downloaders = await Task.WhenAll(files.Select(f => Task.Run(() =>
			{
				var downloader = f.GetDownloader();
				downloader.SynchronizeNow();
				return downloader;
			})));

			Assert.All(downloaders, d => Assert.Equal(1d, d.Progress));
		}

		private class PlayerIOFactory : IDeviceIOFactory
		{
			public DeviceIO CreateNew(Device device) => new PlayerIO(device);
		}

		private class PlayerIO : DeviceIO
		{
			public PlayerIO(Device device) : base(device)
			{
			}

			public override bool IsOnline => true;

			public override IFileInfo GetFile(string path) => new PlayerFileInfo(this, path);

			public override IDirectoryInfo GetDirectory(string path) => null;
		}

		private class PlayerFileInfo : IFileInfo
		{
			public PlayerFileInfo(DeviceIO deviceIO, string path)
			{
				DeviceIO = deviceIO;
				Path = path;
			}

			public DeviceIO DeviceIO { get; }
			public IDirectoryInfo Parent => null;
			public string Path { get; }
			public long Length => new FileInfo(Path).Length;
			public DateTime CreatedTime => File.GetCreationTimeUtc(Path);
			public DateTime LastModifiedTime => File.GetLastWriteTimeUtc(Path);
			public bool Exists => File.Exists(Path);
			public bool IsHidden => false;
			public bool CanSeek => true;
			/// <summary>
			/// False, and OpenWrite throws, so every change has to reach the file through
			/// UploadStream.
			/// </summary>
			public bool CanOpenWriteStream => false;
			public bool CanOpenContainingFolder => false;
			public string FileHash { get; set; }

			public void OpenContainingFolder()
			{
			}

			public void Delete() => File.Delete(Path);

			public void MoveTo(string finalPath) => File.Move(Path, finalPath);

			public Stream OpenRead(bool wholeFileNeeded) => File.OpenRead(Path);

			public Stream OpenWrite() => throw new NotSupportedException();

			public void UploadStream(Stream stream)
			{
				// File.Create truncates, so a shorter upload leaves none of the old bytes behind.
				using (var target = File.Create(Path))
				{
					stream.CopyTo(target);
				}
			}

			public void CloseStream(Stream stream) => stream?.Close();
		}
	}
}
