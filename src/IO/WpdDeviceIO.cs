/*
 * Gives access to files and folders on a portable device through the MediaDevices library,
 * wrapping its objects in the program's IFileInfo and IDirectoryInfo interfaces. The device is
 * looked up by id in UsbMediaDetector's removable device list on every access. Each wrapper
 * constructor obtains it through GetOnlineWpdDevice, which throws DirectoryNotFoundException when
 * the device is missing or offline. Wrappers compare and hash by normalized path and fetch device
 * data lazily where they can.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MediaDevices;
using MediaManager.Utils;
using BelsaTra;

namespace MediaManager.IO
{
  class WpdDeviceIO : DeviceIO
  {
    public WpdDeviceIO(Model.Device device) : base(device)
    {
    }

    /// <summary>
    /// Not cached: each access searches the detector's current list, so it follows the device being
    /// plugged in or removed.
    /// </summary>
    internal RemovabeDeviceInfo DeviceInfo => UsbMediaDetector.Instance.AllRemovableDevices.FirstOrDefault(d => d.DeviceId == Device.Id);

    /// <summary>
    /// A device absent from the list yields null, which is not equal to false, so IsOnline is
    /// false.
    /// </summary>
    public override bool IsOnline => DeviceInfo?.IsOffline == false;

    public override IFileInfo GetFile(string path)
    {
      // Apart from the online check, no device call happens here; the file's MediaFileInfo is
      // fetched on first use.
      return new FileInfoWrapper(this, path);
    }

    public override IDirectoryInfo GetDirectory(string path)
    {
      var wpdDevice = GetOnlineWpdDevice();

      // A null or empty path means the device root.
      if (string.IsNullOrEmpty(path))
        return new DirectoryInfoWrapper(this, wpdDevice.GetRootDirectory());
      else
        return new DirectoryInfoWrapper(this, path);
    }

    private MediaDevice GetOnlineWpdDevice()
    {
      var info = DeviceInfo;
      var wpdDevice = info?.WpdDevice;

      if (wpdDevice == null || info.IsOffline)
        throw new DirectoryNotFoundException($"{Device.Name} ({Device.Id}) is offline");

      return wpdDevice;
    }

    private class FileInfoWrapper : IFileInfo
    {
      private readonly MediaDevice wpdDevice;
      private readonly WpdDeviceIO deviceIO;
      private MediaFileInfo fileInfo;
      private DirectoryInfoWrapper parent;
      private readonly NormalizedString normalizedPath;
      private string fileHash;

      public FileInfoWrapper(WpdDeviceIO deviceIO, MediaFileInfo fileInfo, DirectoryInfoWrapper parent = null)
      {
        this.deviceIO = deviceIO;
        wpdDevice = deviceIO.GetOnlineWpdDevice();
        this.fileInfo = fileInfo;
        // Paths taken from device objects lose a trailing separator before normalizing; the string
        // constructor below keeps the path as given.
        normalizedPath = fileInfo.FullName.TrimDirectorySeparator().ToNormalizedString();
        this.parent = parent;
      }

      public FileInfoWrapper(WpdDeviceIO deviceIO, string path, DirectoryInfoWrapper parent = null)
      {
        this.deviceIO = deviceIO;
        wpdDevice = deviceIO.GetOnlineWpdDevice();
        normalizedPath = path.ToNormalizedString();
        this.parent = parent;
      }

      public DeviceIO DeviceIO => deviceIO;
      /// <summary>
      /// Fetched on first use and then kept, so later changes on the device are not seen.
      /// </summary>
      public MediaFileInfo FileInfo => fileInfo ?? (fileInfo = wpdDevice.GetFileInfo(Path));
      /// <summary>
      /// When the file was not reached through a directory listing, the parent is built from the
      /// path text.
      /// </summary>
      public IDirectoryInfo Parent => parent ?? (parent = new DirectoryInfoWrapper(deviceIO, System.IO.Path.GetDirectoryName(Path)));
      public string Path => normalizedPath.Original;

      public long Length
      {
        get
        {
          var fi = FileInfo;

          // A file the device can't describe reports length 0.
          if (fi == null)
            return 0;

          return (long) fi.Length;
        }
      }

      public bool Exists
      {
        get
        {
          try
          {
            // Any device error counts as the file not existing.
            return wpdDevice.FileExists(Path);
          }
          catch (Exception)
          {
            return false;
          }
        }
      }

      /// <summary>
      /// Device times are converted to UTC; missing values become default(DateTime).
      /// </summary>
      public DateTime CreatedTime => FileInfo?.CreationTime?.ToUniversalTime() ?? default(DateTime);
      public DateTime LastModifiedTime => FileInfo?.LastWriteTime?.ToUniversalTime() ?? default(DateTime);
      public bool IsHidden => FileInfo?.Attributes.HasFlag(MediaFileAttributes.Hidden) == true;

      public bool CanSeek => false;
      public bool CanOpenWriteStream => false;
      public bool CanOpenContainingFolder => false;

      public string FileHash
      {
        get
        {
          // Computed once by FileUtils.BuildFileHash and then cached; the setter lets callers
          // supply a known hash.
          return fileHash ?? (fileHash = FileUtils.BuildFileHash(this));
        }

        set { fileHash = value; }
      }

      /// <summary>
      /// Does nothing, matching CanOpenContainingFolder being false.
      /// </summary>
      public void OpenContainingFolder()
      {
      }

      public void Delete()
      {
        try
        {
          wpdDevice.DeleteFile(Path);
        }
        catch (Exception ex)
        {
          // Failures are logged, not thrown, so callers such as UploadStream carry on.
          LogHelper.Warn($"Cannot delete file '{Path}' from {deviceIO.Device.Name}", ex);
        }
      }

      public void MoveTo(string finalPath)
      {
        wpdDevice.Rename(Path, finalPath);
      }

      public Stream OpenRead(bool wholeFileNeeded)
      {
        // Partial access wraps the device stream in TempStreamWrapper_NoSeek, which copies only as
        // far as reads reach. Callers that need the whole file get the device stream directly.
        if (!wholeFileNeeded) // whole file needed if called by library creator. Otherwise just access data when needed
          return new TempStreamWrapper_NoSeek(FileInfo.OpenRead(), Length);
        else
          return FileInfo.OpenRead();
      }

      public Stream OpenWrite()
      {
        throw new NotSupportedException("Cannot open a write stream on WPD devices. Use Delete + Upload instead");
      }

      public void UploadStream(Stream stream)
      {
        // The device offers no write streams, so new content replaces the old file by deleting it
        // and uploading at the same path.
        Delete();
        wpdDevice.UploadFile(stream, Path);
      }

      public void CloseStream(Stream stream)
      {
        if (stream != null)
          stream.Close();
      }

      public override string ToString()
      {
        return Path;
      }

      public override bool Equals(object obj)
      {
        if (base.Equals(obj))
          return true;

        var other = obj as FileInfoWrapper;

        // Equality uses only the normalized path, matching GetHashCode below.
        return other != null && normalizedPath == other.normalizedPath;
      }

      public override int GetHashCode()
      {
        return normalizedPath.GetHashCode();
      }
    }

    private class DirectoryInfoWrapper : IDirectoryInfo
    {
      private readonly MediaDevice wpdDevice;
      private readonly WpdDeviceIO deviceIO;
      private readonly NormalizedString normalizedPath;
      private DirectoryInfoWrapper parent;

      public DirectoryInfoWrapper(WpdDeviceIO deviceIO, MediaDirectoryInfo directoryInfo, DirectoryInfoWrapper parent = null)
      {
        this.deviceIO = deviceIO;
        wpdDevice = deviceIO.GetOnlineWpdDevice();
        normalizedPath = directoryInfo.FullName.TrimDirectorySeparator().ToNormalizedString();
        this.parent = parent;

        DirectoryInfo = directoryInfo;
      }

      public DirectoryInfoWrapper(WpdDeviceIO deviceIO, string path, DirectoryInfoWrapper parent = null)
      {
        this.deviceIO = deviceIO;
        wpdDevice = deviceIO.GetOnlineWpdDevice();
        normalizedPath = path.ToNormalizedString();
        this.parent = parent;

        // DirectoryInfo stays null for a path that does not exist yet. Enumeration then yields
        // nothing and Parent is null until Create fills it in.
        if (wpdDevice.DirectoryExists(path))
          DirectoryInfo = wpdDevice.GetDirectoryInfo(Path);
      }

      public DeviceIO DeviceIO => deviceIO;
      public MediaDirectoryInfo DirectoryInfo { get; private set; }
      public string Path => normalizedPath.Original;
      public bool Exists => wpdDevice.DirectoryExists(Path);

      /// <summary>
      /// Null at the device root, where the directory object has no parent.
      /// </summary>
      public IDirectoryInfo Parent => parent ?? (parent = DirectoryInfo?.Parent == null ? null : new DirectoryInfoWrapper(deviceIO, System.IO.Path.GetDirectoryName(Path)));

      public IEnumerable<IDirectoryInfo> EnumerateDirectories(string searchPattern = "*", SearchOption searchOption = SearchOption.TopDirectoryOnly)
      {
        return DirectoryInfo?.EnumerateDirectories(searchPattern, searchOption).Select(d => new DirectoryInfoWrapper(deviceIO, d, this)) ?? new DirectoryInfoWrapper[0];
      }

      public IEnumerable<IFileInfo> EnumerateFiles(string searchPattern = "*", SearchOption searchOption = SearchOption.TopDirectoryOnly)
      {
        return DirectoryInfo?.EnumerateFiles(searchPattern, searchOption).Select(f => new FileInfoWrapper(deviceIO, f, this)) ?? new FileInfoWrapper[0];
      }

      public void Create()
      {
        wpdDevice.CreateDirectory(Path);
        // Reloaded so that enumeration and CreateSubDirectory work on the new folder.
        DirectoryInfo = wpdDevice.GetDirectoryInfo(Path);
      }

      public IDirectoryInfo CreateSubDirectory(string name)
      {
        // Needs DirectoryInfo, so the folder must already exist or have been made through Create.
        return new DirectoryInfoWrapper(deviceIO, DirectoryInfo.CreateSubdirectory(name), this);
      }

      public void Delete()
      {
        wpdDevice.DeleteDirectory(Path, false);
      }

      public override string ToString()
      {
        return Path;
      }

      public override bool Equals(object obj)
      {
        if (base.Equals(obj))
          return true;

        var other = obj as DirectoryInfoWrapper;

        return other != null && normalizedPath == other.normalizedPath;
      }

      public override int GetHashCode()
      {
        return normalizedPath.GetHashCode();
      }
    }
  }
}
