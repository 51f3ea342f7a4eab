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
			TestMp3.Write(Path.Combine(music, "a.mp3"), "Alpha", "First Song");
			TestMp3.Write(Path.Combine(music, "b.mp3"), "Beta", "Second Song");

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

		/// <summary>
		/// Starts the example program in a child process and returns what it printed.
		/// </summary>
		internal static string RunExample(string data, string music)
		{
			var exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MediaManager.Example.exe");
			var start = new ProcessStartInfo("mono", $"\"{exe}\" \"{data}\" \"{music}\"")
			{
				UseShellExecute = false,
				RedirectStandardOutput = true,
				RedirectStandardError = true,
			};
			using (var process = Process.Start(start))
			{
				var error = process.StandardError.ReadToEndAsync();
				var output = process.StandardOutput.ReadToEnd();
				Assert.True(process.WaitForExit(180000));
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
