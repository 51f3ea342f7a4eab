using System;
using System.Collections.Concurrent;

using MediaManager.Model;

namespace MediaManager.ItemDisplay
{
	/// <summary>
	/// Values shown in the item display that the store does not keep.
	/// </summary>
	public static class ItemDisplayHelper
	{
		private static readonly ConcurrentDictionary<string, int> videoResolutions = new ConcurrentDictionary<string, int>(StringComparer.OrdinalIgnoreCase);

		/// <summary>
		/// The number of pixels of a video's frame (width times height), read from the file's
		/// properties once per path. Files that are no video or cannot be read give 0.
		/// </summary>
		public static int GetVideoResolution(MediaFile file)
		{
			if (file == null || !file.IsVideo || string.IsNullOrEmpty(file.Path))
				return 0;

			return videoResolutions.GetOrAdd(file.Path, ReadVideoResolution);
		}

		private static int ReadVideoResolution(string path)
		{
			try
			{
				if (!System.IO.File.Exists(path))
					return 0;

				using (var tagFile = TagLib.File.Create(path))
				{
					var properties = tagFile.Properties;
					return properties == null ? 0 : properties.VideoWidth * properties.VideoHeight;
				}
			}
			catch (Exception e)
			{
				MoManager.Logger.Info("Cannot read the video resolution of " + path + ": " + e.Message);
				return 0;
			}
		}
	}
}
