/*
 * Gives a device without storage file and folder objects that hold only a path and their owning
 * NullDeviceIO; GetFile and GetDirectory make a new one on each call and check nothing. Queries
 * answer with fixed values and empty lists, and each call that would touch storage throws the
 * NotSupportedException built by NoAccess.
 */
using System;
using System.Collections.Generic;
using System.IO;
using MediaManager.Model;

namespace MediaManager.IO
{
	/// <summary>
	/// IO of a device that has no storage of its own (server and container collections): its files
	/// never exist here, folders are empty and every file access is refused.
	/// </summary>
	internal class NullDeviceIO : DeviceIO
	{
		public NullDeviceIO(Device device) : base(device)
		{
		}

		/// <summary>
		/// There is no storage that could be missing, so the device counts as reachable.
		/// </summary>
		public override bool IsOnline => true;

		public override IFileInfo GetFile(string path)
		{
			return new NullFileInfo(this, path);
		}

		public override IDirectoryInfo GetDirectory(string path)
		{
			return new NullDirectoryInfo(this, path);
		}

		/// <summary>
		/// Builds but does not throw the exception, so the throw happens in the refused member and
		/// the stack trace starts there; a null Device leaves the name part empty.
		/// </summary>
		private NotSupportedException NoAccess(string path)
		{
			return new NotSupportedException($"'{path}' of '{Device?.Name}' has no local storage");
		}

		private class NullFileInfo : IFileInfo
		{
			private readonly NullDeviceIO deviceIO;

			public NullFileInfo(NullDeviceIO deviceIO, string path)
			{
				this.deviceIO = deviceIO;
				Path = path;
			}

			public DeviceIO DeviceIO => deviceIO;
			/// <summary>
			/// Built again on each read from the path, e.g. "Music\a.mp3" gives the folder "Music".
			/// </summary>
			public IDirectoryInfo Parent => new NullDirectoryInfo(deviceIO, System.IO.Path.GetDirectoryName(Path ?? ""));
			public string Path { get; }
			public long Length => 0;
			public DateTime CreatedTime => default(DateTime);
			public DateTime LastModifiedTime => default(DateTime);
			public bool Exists => false;
			public bool IsHidden => false;
			public bool CanSeek => false;
			public bool CanOpenWriteStream => false;
			public bool CanOpenContainingFolder => false;
			/// <summary>
			/// Only holds what is assigned; nothing here computes a hash.
			/// </summary>
			public string FileHash { get; set; }

			/// <summary>
			/// Does nothing instead of refusing; CanOpenContainingFolder already reports false.
			/// </summary>
			public void OpenContainingFolder()
			{
			}

			public void Delete()
			{
				throw deviceIO.NoAccess(Path);
			}

			public void MoveTo(string finalPath)
			{
				throw deviceIO.NoAccess(Path);
			}

			public Stream OpenRead(bool wholeFileNeeded)
			{
				throw deviceIO.NoAccess(Path);
			}

			public Stream OpenWrite()
			{
				throw deviceIO.NoAccess(Path);
			}

			public void UploadStream(Stream stream)
			{
				throw deviceIO.NoAccess(Path);
			}

			/// <summary>
			/// OpenRead and OpenWrite never return a stream, so this only closes a stream from
			/// elsewhere; null is ignored.
			/// </summary>
			public void CloseStream(Stream stream)
			{
				stream?.Close();
			}

			public override string ToString()
			{
				return Path;
			}
		}

		private class NullDirectoryInfo : IDirectoryInfo
		{
			private readonly NullDeviceIO deviceIO;

			public NullDirectoryInfo(NullDeviceIO deviceIO, string path)
			{
				this.deviceIO = deviceIO;
				Path = path;
			}

			public DeviceIO DeviceIO => deviceIO;
			public string Path { get; }
			/// <summary>
			/// An empty or null path is the root and has no parent, e.g. "Music\Rock" gives
			/// "Music", then "", then null.
			/// </summary>
			public IDirectoryInfo Parent => string.IsNullOrEmpty(Path) ? null : new NullDirectoryInfo(deviceIO, System.IO.Path.GetDirectoryName(Path));
			public bool Exists => false;

			public IEnumerable<IDirectoryInfo> EnumerateDirectories(string searchPattern = "*", SearchOption searchOption = SearchOption.TopDirectoryOnly)
			{
				return new IDirectoryInfo[0];
			}

			public IEnumerable<IFileInfo> EnumerateFiles(string searchPattern = "*", SearchOption searchOption = SearchOption.TopDirectoryOnly)
			{
				return new IFileInfo[0];
			}

			public void Create()
			{
				throw deviceIO.NoAccess(Path);
			}

			public IDirectoryInfo CreateSubDirectory(string name)
			{
				throw deviceIO.NoAccess(Path);
			}

			public void Delete()
			{
				throw deviceIO.NoAccess(Path);
			}

			public override string ToString()
			{
				return Path;
			}
		}
	}
}
