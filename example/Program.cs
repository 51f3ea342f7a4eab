using System;
using System.Linq;
using System.Threading;
using MediaManager;
using MediaManager.Config;
using MediaManager.ViewModel;

namespace MediaManager.Example
{
	/// <summary>
	/// Plays the host's part: points the module at a data folder and a music folder, starts it and
	/// prints what it loaded.
	/// </summary>
	public static class Program
	{
		public static int Main(string[] args)
		{
			if (args.Length < 2)
			{
				Console.Error.WriteLine("usage: MediaManager.Example.exe DATA_FOLDER MUSIC_FOLDER");
				return 2;
			}

			MoSettings.DataFolder = System.IO.Path.GetFullPath(args[0]);
			MoSettings.Instance.PcMusicFolder = System.IO.Path.GetFullPath(args[1]);

			var manager = MoManager.Instance;
			manager.Initialize();
			WaitUntilLoadedAndScanned(manager.MainVm);

			foreach (var device in manager.DeviceManager.AllDevices)
			{
				Console.WriteLine($"Device {device.Id}: {device.AudioBaseFolder?.FullPath}");
			}
			var dataVm = manager.MainVm.DataVm;
			var files = dataVm.AllFiles.OfType<MediaFileVm>().ToList();
			Console.WriteLine($"Files: {files.Count}, genres: {dataVm.AllGenres.Count()}, artists: {dataVm.AllArtists.Count()}, albums: {dataVm.AllAlbums.Count()}");
			foreach (var file in files)
			{
				Console.WriteLine($"{file.Entity.Artist} - {file.Entity.Title} ({file.Entity.Path})");
			}
			// Ends the process at once: the module's background work is still running, and Mono
			// aborts such threads when Main returns, which can fail inside its own timer thread.
			Console.Out.Flush();
			Environment.Exit(0);
			return 0;
		}

		/// <summary>
		/// The module shows a progress while it loads its data and scans the devices, and clears
		/// it when done.
		/// </summary>
		private static void WaitUntilLoadedAndScanned(MainVm mainVm)
		{
			var deadline = DateTime.Now.AddMinutes(2);
			bool started = false;
			while (DateTime.Now < deadline)
			{
				started |= mainVm.ProgressVm.CurrentProgress != null;
				if (started && mainVm.ProgressVm.CurrentProgress == null)
				{
					return;
				}
				Thread.Sleep(100);
			}
		}
	}
}
