/*
 * Keeps the last recorded duration of each key and stores it as XML in the data folder. The
 * Durations property loads the file lazily under fileLock and reads it again whenever the folder
 * path changes. Record updates the map and then rewrites the whole file. Load and Save log
 * failures and carry on with what they have.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using MediaManager.Config;

namespace MediaManager.Progress.Statistics
{
	/// <summary>
	/// The last measured duration of each named progress step, kept in ProgressStatistics.xml in
	/// the module's data folder so that dynamic weights carry over to the next start.
	/// </summary>
	public static class ProgressStatistics
	{
		private const string FileName = "ProgressStatistics.xml";
		private static readonly object fileLock = new object();
		private static ConcurrentDictionary<string, TimeSpan> durations;
		private static string loadedFrom;

		public static TimeSpan? GetDuration(string key)
		{
			return Durations.TryGetValue(key, out var duration) ? duration : (TimeSpan?)null;
		}

		public static void Record(string key, TimeSpan duration)
		{
			Durations[key] = duration;
			// The Durations getter above has already set durations and loadedFrom, which Save
			// reads directly.
			Save();
		}

		private static string FilePath => Path.Combine(MoSettings.Instance.AppDataFolder, FileName);

		private static ConcurrentDictionary<string, TimeSpan> Durations
		{
			get
			{
				lock (fileLock)
				{
					// Read again when the data folder was changed.
					var path = FilePath;
					// Records are saved at once, so swapping to the new folder's file drops
					// nothing that was recorded.
					if (durations == null || loadedFrom != path)
					{
						durations = new ConcurrentDictionary<string, TimeSpan>(Load(path));
						loadedFrom = path;
					}

					return durations;
				}
			}
		}

		private static Dictionary<string, TimeSpan> Load(string path)
		{
			try
			{
				if (File.Exists(path))
				{
					// For a duplicated Key the last Step wins. A Step without Key or Seconds
					// throws, so the whole read gives an empty map.
					return XDocument.Load(path).Root.Elements("Step")
						.GroupBy(e => (string)e.Attribute("Key"))
						.ToDictionary(g => g.Key, g => TimeSpan.FromSeconds((double)g.Last().Attribute("Seconds")));
				}
			}
			catch (Exception e)
			{
				LogHelper.Info("Cannot read the progress statistics '" + path + "'", e);
			}

			return new Dictionary<string, TimeSpan>();
		}

		private static void Save()
		{
			lock (fileLock)
			{
				try
				{
					// The file is rewritten in full, sorted by key, with each duration stored as
					// total seconds.
					var document = new XDocument(new XElement("ProgressStatistics",
						durations.OrderBy(p => p.Key).Select(p => new XElement("Step", new XAttribute("Key", p.Key), new XAttribute("Seconds", p.Value.TotalSeconds)))));
					Directory.CreateDirectory(Path.GetDirectoryName(loadedFrom));
					document.Save(loadedFrom);
				}
				catch (Exception e)
				{
					LogHelper.Info("Cannot save the progress statistics '" + loadedFrom + "'", e);
				}
			}
		}
	}
}
