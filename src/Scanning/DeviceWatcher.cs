/*
 * Watches a device's root directories for file-system changes and reports them in batches. Start
 * creates one watcher per existing root, and their event handlers push full paths into a queue
 * unless the shared ignore list matches them. A background loop, started in the constructor,
 * drains that queue into a case-insensitive set and raises FilesChanged once a 50 ms pass finds
 * nothing new. The ignore list is static, so IgnorePath affects every instance, and expired rules
 * are purged on each file event. Stop and Dispose tear down the watchers, and Dispose also ends
 * the loop.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using MediaManager.Model;
namespace MediaManager.Scanning
{
	internal class DeviceWatcher : IDisposable
	{
		public class FilesChangedEventArgs : EventArgs
		{
			public List<string> ChangedFiles
			{
				get;
			}
			public FilesChangedEventArgs(IEnumerable<string> changedFiles)
			{
				ChangedFiles = changedFiles.ToList();
			}
		}
		/// <summary>
		/// An ignore rule that suppresses events for a path prefix, or for a file-name prefix when
		/// IsFileName is set, until ExpirationDate passes.
		/// </summary>
		private class PathInfo
		{
			public NormalizedString FilePath
			{
				get;
			}
			public bool IsFileName
			{
				get;
			}
			public DateTime ExpirationDate
			{
				get;
			}
			public bool IsAlive => DateTime.Now < ExpirationDate;
			public PathInfo(NormalizedString normalizedPath, int secondsToIgnore, bool isFileName)
			{
				FilePath = normalizedPath;
				IsFileName = isFileName;
				ExpirationDate = DateTime.Now.AddSeconds(secondsToIgnore);
			}
			/// <summary>
			/// Compares either the full path or only its file name with the stored prefix, with
			/// both normalized first. Ignoring a folder therefore also matches every file below it.
			/// An expired rule never matches, even before Cleanup removes it.
			/// </summary>
			public bool Pass(string path)
			{
				string comparedPath = IsFileName ? Path.GetFileName(path) : path;
				return comparedPath.ToNormalizedString().Normalized.StartsWith(FilePath.Normalized) && IsAlive;
			}
		}
		public delegate void FilesChangedEventHandler(object sender, FilesChangedEventArgs e);
		/// <summary>
		/// Keyed by the normalized path, so calling IgnorePath again for the same path replaces the
		/// rule and restarts its timer.
		/// </summary>
		private static readonly ConcurrentDictionary<NormalizedString, PathInfo> filesToIgnore = new ConcurrentDictionary<NormalizedString, PathInfo>();
		private readonly List<FileSystemWatcher> fileWatchers = new List<FileSystemWatcher>();
		private readonly Device device;
		private ConcurrentQueue<string> filesQueue = new ConcurrentQueue<string>();
		private bool isDisposed;
		public event FilesChangedEventHandler FilesChanged;
		public DeviceWatcher(Device device)
		{
			this.device = device;
			// While each 50 ms pass keeps dequeuing paths, the loop only collects them. The batch
			// is raised on the first pass that finds the queue empty, so a burst of events becomes
			// one FilesChanged call with case-insensitive duplicates merged. Handlers run on this
			// background task, not on the thread that created the watcher.
			Task.Run(async () =>
			{
				HashSet<string> files = new HashSet<string>(StringComparer.InvariantCultureIgnoreCase);
				while (!isDisposed)
				{
					bool anyQueued = false;
					while (filesQueue.TryDequeue(out var file))
					{
						anyQueued = true;
						files.Add(file);
					}
					if (anyQueued)
					{
						await Task.Delay(50);
					}
					else if (!files.Any())
					{
						await Task.Delay(50);
					}
					else
					{
						List<string> changedFiles = files.ToList();
						files.Clear();
						// Checked again so that a batch collected just before Dispose is not
						// raised after it.
						if (!isDisposed)
						{
							this.FilesChanged?.Invoke(this, new FilesChangedEventArgs(changedFiles));
						}
					}
				}
			});
		}
		private static void Cleanup()
		{
			// Expired rules are copied to a list before removal, so the dictionary is not changed
			// while it is being enumerated.
			foreach (PathInfo item in filesToIgnore.Values.Where(i => !i.IsAlive).ToList())
			{
				filesToIgnore.TryRemove(item.FilePath, out var _);
			}
		}
		public static void IgnorePath(string path, bool isFileName = false, int secondsToIgnore = 30)
		{
			NormalizedString normalizedString = path.ToNormalizedString();
			filesToIgnore[normalizedString] = new PathInfo(normalizedString, secondsToIgnore, isFileName);
		}
		public void Start()
		{
			if (isDisposed)
			{
				throw new ObjectDisposedException("DeviceWatcher");
			}
			// Existing watchers are disposed first, so calling Start twice does not leave two
			// watchers reporting each event.
			ClearWatchers();
			// Roots that do not exist, or whose watcher could not be created, come back as null
			// and are dropped.
			fileWatchers.AddRange(RootDirectory.GetCleanedRootDirectories(device.AllRootDirectories)
				.Select(CreateFileSystemWatcher).Where(w => w != null));
		}
		public void Stop()
		{
			ClearWatchers();
			// Paths still in the old queue are dropped with it. Paths the loop has already moved
			// into its batch are still reported.
			filesQueue = new ConcurrentQueue<string>();
		}
		private FileSystemWatcher CreateFileSystemWatcher(RootDirectory rootDirectory)
		{
			try
			{
				if (!Directory.Exists(rootDirectory.FullPath))
				{
					return null;
				}
				FileSystemWatcher fileSystemWatcher = new FileSystemWatcher(rootDirectory.FullPath)
				{
					IncludeSubdirectories = true,
					NotifyFilter = NotifyFilters.FileName | NotifyFilters.Attributes | NotifyFilters.Size | NotifyFilters.LastWrite,
					EnableRaisingEvents = true
				};
				fileSystemWatcher.Changed += Watcher_Changed;
				fileSystemWatcher.Created += Watcher_Changed;
				fileSystemWatcher.Deleted += Watcher_Changed;
				fileSystemWatcher.Renamed += Watcher_Changed;
				return fileSystemWatcher;
			}
			catch (Exception)
			{
				return null;
			}
		}
		private void ClearWatchers()
		{
			fileWatchers.ForEach(f => f.Dispose());
			fileWatchers.Clear();
		}
		private void Watcher_Changed(object sender, FileSystemEventArgs e)
		{
			// Stale rules are purged on every event, because nothing else removes them.
			Cleanup();
			if (filesToIgnore.Any(f => f.Value.Pass(e.FullPath)))
			{
				return;
			}
			filesQueue.Enqueue(e.FullPath);
			// For a rename, both the new and the old path are queued, so listeners also see that
			// the old name is gone.
			if (e is RenamedEventArgs renamedEventArgs)
			{
				filesQueue.Enqueue(renamedEventArgs.OldFullPath);
			}
		}
		protected virtual void Dispose(bool disposing)
		{
			if (!isDisposed)
			{
				if (disposing)
				{
					ClearWatchers();
				}
				isDisposed = true;
			}
		}
		public void Dispose()
		{
			Dispose(disposing: true);
		}
	}
}
