/*
 * Creates silent mp3 files for tests: raw frames are written and the stream closed, then TagLib
 * opens the file, lets the caller set tags and saves it.
 */
using System;
using System.IO;

namespace MediaManager.Tests
{
	internal static class TestMp3
	{
		/// <summary>
		/// Silent MPEG-1 layer III frames of 26 ms (40 by default), tagged through TagLib.
		/// </summary>
		public static void Write(string path, Action<TagLib.Tag> tag, int frames = 40)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			var frame = new byte[417];
			frame[0] = 0xFF;
			frame[1] = 0xFB;
			frame[2] = 0x90;
			frame[3] = 0x64;
			using (var stream = File.Create(path))
			{
				for (int i = 0; i < frames; i++)
				{
					stream.Write(frame, 0, frame.Length);
				}
			}
			// The save runs even without a callback; the second overload only sets performer and
			// title.
			using (var file = TagLib.File.Create(path))
			{
				tag?.Invoke(file.Tag);
				file.Save();
			}
		}

		public static void Write(string path, string artist, string title, int frames = 40)
		{
			Write(path, tag =>
			{
				tag.Performers = new[] { artist };
				tag.Title = title;
			}, frames);
		}
	}
}
