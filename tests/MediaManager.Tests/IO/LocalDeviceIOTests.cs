/*
 * Drives a device on a local temp folder through the IO object built from DeviceIO.Factory. Files
 * are created, listed, read, moved, deleted and hashed, and uploads, free-path search and the file
 * tree are checked on the same folder. Each test instance makes its own folder and device in the
 * constructor and deletes the folder again in Dispose, so tests share no files. The factory is set
 * before the device's IO is first used. A server device without storage gets a NullDeviceIO that
 * lists nothing and refuses reads.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using MediaManager.IO;
using MediaManager.Model;
using MediaManager.Scanning;
using MediaManager.Utils;
using Xunit;

namespace MediaManager.Tests.IO
{
	/// <summary>
	/// A device on a local folder, reached through the IO object its type gives it.
	/// </summary>
	public class LocalDeviceIOTests : IDisposable
	{
		/// <summary>
		/// A new GUID per test instance keeps the folders of separate tests and runs apart.
		/// </summary>
		private readonly string folder = Path.Combine(Path.GetTempPath(), "mm-io-" + Guid.NewGuid().ToString("N"));
		private readonly Device device;

		public LocalDeviceIOTests()
		{
			Directory.CreateDirectory(folder);
			// The static factory is process-wide state that other test classes also set.
			DeviceIO.Factory = new DeviceIOFactory();
			// The audio base folder is the temp folder, so every path the tests build below it
			// belongs to this device.
			device = new Device { Id = "Local", Name = "Local", Type = DeviceTypes.Fix, AudioBaseFolder = new RootDirectory(folder) };
		}

		public void Dispose()
		{
			if (Directory.Exists(folder))
			{
				// Recursive, because tests leave subfolders such as Artist behind.
				Directory.Delete(folder, true);
			}
		}

		private static void Write(IFileInfo file, string text)
		{
			// Writes through the IO object's own stream, not through File, so the device's write
			// path is the one tested.
			using (var stream = file.OpenWrite())
			{
				var bytes = Encoding.UTF8.GetBytes(text);
				stream.Write(bytes, 0, bytes.Length);
			}
		}

		private static string Read(IFileInfo file)
		{
			// Passing true asks for the whole file, which a read to the end needs.
			using (var reader = new StreamReader(file.OpenRead(true)))
			{
				return reader.ReadToEnd();
			}
		}

		[Fact]
		public void FilesAreWrittenListedReadMovedAndDeleted()
		{
			var path = Path.Combine(folder, "Artist", "Song.mp3");
			var file = device.IO.GetFile(path);
			// The Artist folder does not exist yet, so the parent must be created before the
			// write.
			file.Parent.Create();
			Write(file, "some music");

			var root = device.IO.GetDirectory(folder);
			// Without a search option only the direct subfolder is listed.
			Assert.Equal(new[] { "Artist" }, root.EnumerateDirectories().Select(d => Path.GetFileName(d.Path)).ToArray());
			var listed = root.EnumerateFiles("*", SearchOption.AllDirectories).Single();
			// The file found by listing equals the one GetFile made for the same path.
			Assert.Equal(file, listed);
			// "some music" is 10 bytes in UTF-8.
			Assert.Equal(10, listed.Length);
			Assert.Equal("some music", Read(listed));

			var newPath = Path.Combine(folder, "Song.mp3");
			listed.MoveTo(newPath);
			Assert.False(File.Exists(path));
			Assert.Equal("some music", Read(device.IO.GetFile(newPath)));

			device.IO.GetFile(newPath).Delete();
			Assert.False(device.IO.GetFile(newPath).Exists);
			Assert.Empty(root.EnumerateFiles("*", SearchOption.AllDirectories));
		}

		[Fact]
		public void AnUploadOverALongerFileLeavesOnlyTheNewContent()
		{
			var path = Path.Combine(folder, "Song.mp3");
			// The old content is longer than the new one, so any tail of it left behind would show
			// in the comparison below.
			File.WriteAllText(path, "the old and longer content");
			var source = Path.Combine(folder, "new.mp3");
			File.WriteAllText(source, "new content");
			var file = new MediaFile { Collection = new Collection { Device = device }, Path = path };

			new MoFileUploader(source, file).SynchronizeNow();

			Assert.Equal("new content", File.ReadAllText(path));
		}

		[Fact]
		public void TheHashFollowsTheContent()
		{
			var a = device.IO.GetFile(Path.Combine(folder, "a.txt"));
			var b = device.IO.GetFile(Path.Combine(folder, "b.txt"));
			Write(a, "same");
			Write(b, "same");

			// The hash depends on content only: two files with the same text hash alike, and the
			// value matches FileUtils.BuildFileHash on the path.
			Assert.Equal(a.FileHash, b.FileHash);
			Assert.Equal(FileUtils.BuildFileHash(Path.Combine(folder, "a.txt")), a.FileHash);

			var c = device.IO.GetFile(Path.Combine(folder, "c.txt"));
			Write(c, "other");
			Assert.NotEqual(a.FileHash, c.FileHash);
		}

		[Fact]
		public void AFreePathIsFoundNextToAnExistingFile()
		{
			var path = Path.Combine(folder, "Song.mp3");
			// A path that is still free comes back unchanged.
			Assert.Equal(path, FileUtils.GetFinalPath(device, path));

			File.WriteAllText(path, "x");
			// Once Song.mp3 exists, a counter goes before the extension: Song_1.mp3.
			Assert.Equal(Path.Combine(folder, "Song_1.mp3"), FileUtils.GetFinalPath(device, path));
			// When the occupied path is also passed as the third argument, that path comes back as
			// it is.
			Assert.Equal(path, FileUtils.GetFinalPath(device, path, path));

			File.WriteAllText(Path.Combine(folder, "Song_1.mp3"), "x");
			// With Song_1.mp3 also taken, the counter goes on to Song_2.mp3.
			Assert.Equal(Path.Combine(folder, "Song_2.mp3"), FileUtils.GetFinalPath(device, path));
		}

		[Fact]
		public async Task TheFileTreeHoldsEveryFolderAndFileBelowTheRoot()
		{
			Directory.CreateDirectory(Path.Combine(folder, "a", "b"));
			File.WriteAllText(Path.Combine(folder, "1.mp3"), "1");
			File.WriteAllText(Path.Combine(folder, "a", "2.mp3"), "2");
			File.WriteAllText(Path.Combine(folder, "a", "b", "3.mp3"), "3");

			var tree = new FileTree(device.IO.GetDirectory(folder));
			await tree.BuildAsync(null);

			// One node per folder: the root, a and a\b make three, and together they hold the
			// three mp3 files.
			var nodes = tree.Root.GetAllChildren(true).ToList();
			Assert.Equal(3, nodes.Count);
			Assert.Equal(new[] { "1.mp3", "2.mp3", "3.mp3" }, nodes.SelectMany(n => n.Files).Select(f => Path.GetFileName(f.Path)).OrderBy(n => n).ToArray());
		}

		[Fact]
		public async Task AMissingRootFolderStopsTheFileTree()
		{
			var tree = new FileTree(device.IO.GetDirectory(Path.Combine(folder, "missing")));

			// The missing root surfaces as DirectoryNotFoundException from BuildAsync instead of
			// an empty tree.
			await Assert.ThrowsAsync<DirectoryNotFoundException>(() => tree.BuildAsync(null));
		}

		[Fact]
		public void ADeviceWithoutStorageHasNoFiles()
		{
			var server = new Device { Id = "S", Type = DeviceTypes.Server };

			// A server type gets a NullDeviceIO: files do not exist, folders list nothing and
			// reading throws NotSupportedException.
			Assert.IsType<NullDeviceIO>(server.IO);
			Assert.False(server.IO.GetFile("x.mp3").Exists);
			Assert.Empty(server.IO.GetDirectory("").EnumerateFiles());
			Assert.Throws<NotSupportedException>(() => server.IO.GetFile("x.mp3").OpenRead(true));
		}
	}
}
