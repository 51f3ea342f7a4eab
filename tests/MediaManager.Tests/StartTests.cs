/*
 * Starts the example program as a child process on a temporary data folder and a music folder. The
 * tests check what it prints and what it stores in Database\MediaFiles.xml and OtherFiles.xml.
 * Repeated starts on the same data folder must load the stored files, keep their ids when the
 * music folder is away, and resolve another file stored on a media file's path.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace MediaManager.Tests
{
	/// <summary>
	/// Starts the module the way the host does, through the example program, on a new data folder
	/// and a music folder holding two tagged mp3 files.
	/// </summary>
	public class StartTests : IDisposable
	{
		/// <summary>
		/// xUnit builds a new instance for each test, so every test gets its own folder, which
		/// Dispose removes afterwards.
		/// </summary>
		private readonly string folder = Path.Combine(Path.GetTempPath(), "mm-start-" + Guid.NewGuid().ToString("N"));
		private string Data => Path.Combine(folder, "data");
		private string Music => Path.Combine(folder, "music");

		public StartTests()
		{
			// TestMp3.Write is called before the music folder exists, so it must create the
			// folder.
			TestMp3.Write(Path.Combine(Music, "a.mp3"), "Alpha", "First Song");
			TestMp3.Write(Path.Combine(Music, "b.mp3"), "Beta", "Second Song");
		}

		[Fact]
		public void StartFindsTheTaggedFilesAndASecondStartLoadsThemFromTheStore()
		{
			var first = RunExample(Data, Music);
			// The example prints a file count. "Files: 2," means both mp3 files were found.
			Assert.Contains("Files: 2,", first);
			Assert.Contains("Alpha - First Song", first);
			Assert.Contains("Beta - Second Song", first);

			var stored = File.ReadAllText(Path.Combine(Data, "Database", "MediaFiles.xml"));
			Assert.Contains("First Song", stored);
			Assert.Contains("Second Song", stored);

			// The second start runs on the data folder the first start filled.
			var second = RunExample(Data, Music);
			Assert.Contains("Alpha - First Song", second);
			Assert.Contains("Beta - Second Song", second);
		}

		[Fact]
		public void AMusicFolderThatIsAwayKeepsItsStoredFilesAndTheirIds()
		{
			RunExample(Data, Music);
			var ids = StoredIds();
			Assert.Equal(2, ids.Length);

			// Moving the folder away makes it missing for the next start, without deleting any
			// files.
			Directory.Move(Music, Music + "-away");
			RunExample(Data, Music);
			Assert.Equal(ids, StoredIds());

			Directory.Move(Music + "-away", Music);
			// Once the folder is back, there are still two files with the same ids, so nothing was
			// stored twice.
			Assert.Contains("Files: 2,", RunExample(Data, Music));
			Assert.Equal(ids, StoredIds());
		}

		[Fact]
		public void AStoredOtherFileOnTheSamePathAsAMediaFileIsRemovedAndTheMediaFileKept()
		{
			RunExample(Data, Music);
			var ids = StoredIds();
			var song = XDocument.Load(Path.Combine(Data, "Database", "MediaFiles.xml")).Root.Elements("Item").Single(i => i.Element("Path").Value.EndsWith("a.mp3"));
			var otherFiles = Path.Combine(Data, "Database", "OtherFiles.xml");
			// Writes an OtherFiles.xml with one item that copies the song's collection id and
			// path, so the same path is stored both as a media file and as another file.
			new XElement("OtherFiles", new XElement("Item", song.Element("Collection_Id"), song.Element("Path"), new XElement("Id", 1))).Save(otherFiles);

			RunExample(Data, Music);

			Assert.Equal(ids, StoredIds());
			Assert.Empty(XDocument.Load(otherFiles).Root.Elements("Item"));
		}

		private string[] StoredIds()
		{
			// The ids are sorted, so comparisons between starts do not depend on the order in the
			// store.
			return XDocument.Load(Path.Combine(Data, "Database", "MediaFiles.xml")).Root.Elements("Item").Select(i => i.Element("Id").Value).OrderBy(i => i).ToArray();
		}

		/// <summary>
		/// Starts the example program in a child process and returns what it printed.
		/// </summary>
		internal static string RunExample(string data, string music)
		{
			var exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MediaManager.Example.exe");
			// Runs the exe through mono, passing the data folder and the music folder as quoted
			// arguments.
			var start = new ProcessStartInfo("mono", $"\"{exe}\" \"{data}\" \"{music}\"")
			{
				UseShellExecute = false,
				RedirectStandardOutput = true,
				RedirectStandardError = true,
			};
			using (var process = Process.Start(start))
			{
				// Error output is read in the background while standard output is read to its end.
				// This way a full error pipe cannot stall the child.
				var error = process.StandardError.ReadToEndAsync();
				var output = process.StandardOutput.ReadToEnd();
				// Waits at most 180000 ms, which is three minutes.
				Assert.True(process.WaitForExit(180000));
				// If the exit code is not 0, the child's error output becomes the failure message.
				Assert.True(process.ExitCode == 0, error.Result);
				return output;
			}
		}

		public void Dispose()
		{
			if (Directory.Exists(folder))
			{
				Directory.Delete(folder, true);
			}
		}
	}
}
