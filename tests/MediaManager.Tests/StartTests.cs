using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace MediaManager.Tests
{
	/// <summary>
	/// Starts the module the way the host does, through the example program, on a new data folder
	/// and a music folder holding two tagged mp3 files.
	/// </summary>
	public class StartTests : IDisposable
	{
		private readonly string folder = Path.Combine(Path.GetTempPath(), "mm-start-" + Guid.NewGuid().ToString("N"));

		[Fact]
		public void StartFindsTheTaggedFilesAndASecondStartLoadsThemFromTheStore()
		{
			var data = Path.Combine(folder, "data");
			var music = Path.Combine(folder, "music");
			WriteMp3(Path.Combine(music, "a.mp3"), "Alpha", "First Song");
			WriteMp3(Path.Combine(music, "b.mp3"), "Beta", "Second Song");

			var first = RunExample(data, music);
			Assert.Contains("Files: 2,", first);
			Assert.Contains("Alpha - First Song", first);
			Assert.Contains("Beta - Second Song", first);

			var stored = File.ReadAllText(Path.Combine(data, "Database", "MediaFiles.xml"));
			Assert.Contains("First Song", stored);
			Assert.Contains("Second Song", stored);

			var second = RunExample(data, music);
			Assert.Contains("Alpha - First Song", second);
			Assert.Contains("Beta - Second Song", second);
		}

		private static string RunExample(string data, string music)
		{
			var exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MediaManager.Example.exe");
			var start = new ProcessStartInfo("mono", $"\"{exe}\" \"{data}\" \"{music}\"")
			{
				UseShellExecute = false,
				RedirectStandardOutput = true,
			};
			using (var process = Process.Start(start))
			{
				var output = process.StandardOutput.ReadToEnd();
				Assert.True(process.WaitForExit(180000));
				Assert.Equal(0, process.ExitCode);
				return output;
			}
		}

		/// <summary>
		/// A few silent MPEG-1 layer III frames, tagged through TagLib.
		/// </summary>
		private static void WriteMp3(string path, string artist, string title)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			var frame = new byte[417];
			frame[0] = 0xFF;
			frame[1] = 0xFB;
			frame[2] = 0x90;
			frame[3] = 0x64;
			using (var stream = File.Create(path))
			{
				for (int i = 0; i < 40; i++)
				{
					stream.Write(frame, 0, frame.Length);
				}
			}
			using (var file = TagLib.File.Create(path))
			{
				file.Tag.Performers = new[] { artist };
				file.Tag.Title = title;
				file.Tag.Album = "Album " + artist;
				file.Save();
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
