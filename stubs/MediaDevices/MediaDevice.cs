// Stand-in for the portable-device library (Windows Portable Devices): each existing folder named in
// the environment variable MEDIA_DEVICE_FOLDERS (several are separated as in PATH) is a connected
// portable device. Its one drive is that folder, its folders and files are the folder's, and paths
// on the device are their full paths; the file work is done on the folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace MediaDevices
{
    public class MediaDevice
    {
        private const string FoldersSetting = "MEDIA_DEVICE_FOLDERS";

        private MediaDevice(string folder)
        {
            DeviceId = folder;
            FriendlyName = Path.GetFileName(folder);
        }

        /// <summary>
        /// The device's folder, which is its id.
        /// </summary>
        public string DeviceId { get; private set; }
        public string FriendlyName { get; private set; }
        public string Model { get; private set; }

        /// <summary>
        /// Lists the connected portable devices: the existing folders of the setting.
        /// </summary>
        public static IEnumerable<MediaDevice> GetDevices()
        {
            var folders = Environment.GetEnvironmentVariable(FoldersSetting) ?? "";
            return folders.Split(new[] { Path.PathSeparator }, StringSplitOptions.RemoveEmptyEntries)
                .Select(f => Path.GetFullPath(f).TrimEnd(Path.DirectorySeparatorChar))
                .Where(Directory.Exists)
                .Select(f => new MediaDevice(f));
        }

        public void Connect()
        {
        }

        public MediaDriveInfo[] GetDrives()
        {
            return new[] { new MediaDriveInfo { Name = DeviceId } };
        }

        public MediaDirectoryInfo GetRootDirectory()
        {
            return GetDirectoryInfo(DeviceId);
        }

        public MediaDirectoryInfo GetDirectoryInfo(string path)
        {
            return new MediaDirectoryInfo(this, path);
        }

        public MediaFileInfo GetFileInfo(string path)
        {
            var file = new FileInfo(path);
            return new MediaFileInfo
            {
                FullName = file.FullName,
                Length = (ulong)file.Length,
                CreationTime = file.CreationTime,
                LastWriteTime = file.LastWriteTime,
                Attributes = file.Attributes.HasFlag(FileAttributes.Hidden) ? MediaFileAttributes.Hidden : MediaFileAttributes.Normal
            };
        }

        public bool FileExists(string path)
        {
            return File.Exists(path);
        }

        public bool DirectoryExists(string path)
        {
            return Directory.Exists(path);
        }

        public void CreateDirectory(string path)
        {
            Directory.CreateDirectory(path);
        }

        public void DeleteDirectory(string path, bool recursive)
        {
            Directory.Delete(path, recursive);
        }

        public void DeleteFile(string path)
        {
            File.Delete(path);
        }

        /// <summary>
        /// Gives the file the new name in its folder, or moves it to the new name when that is a
        /// full path.
        /// </summary>
        public void Rename(string path, string newName)
        {
            File.Move(path, Path.Combine(Path.GetDirectoryName(path), newName));
        }

        public void UploadFile(Stream source, string path)
        {
            using (var file = File.Create(path))
            {
                source.CopyTo(file);
            }
        }
    }

    public class MediaDriveInfo
    {
        public string Name { get; set; }
    }

    [Flags]
    public enum MediaFileAttributes
    {
        None = 0,
        Normal = 1,
        ReadOnly = 2,
        Hidden = 4,
        System = 8,
        Directory = 16,
        Object = 32,
    }

    public class MediaDirectoryInfo
    {
        private readonly MediaDevice device;

        internal MediaDirectoryInfo(MediaDevice device, string path)
        {
            this.device = device;
            FullName = path;
        }

        public string FullName { get; }

        /// <summary>
        /// The folder holding this one; the device's root has none.
        /// </summary>
        public MediaDirectoryInfo Parent => FullName.TrimEnd(Path.DirectorySeparatorChar) == device.DeviceId ? null : device.GetDirectoryInfo(Path.GetDirectoryName(FullName));

        public IEnumerable<MediaDirectoryInfo> EnumerateDirectories(string searchPattern, SearchOption searchOption)
        {
            return Directory.EnumerateDirectories(FullName, searchPattern, searchOption).Select(device.GetDirectoryInfo);
        }

        public IEnumerable<MediaFileInfo> EnumerateFiles(string searchPattern, SearchOption searchOption)
        {
            return Directory.EnumerateFiles(FullName, searchPattern, searchOption).Select(device.GetFileInfo);
        }

        public MediaDirectoryInfo CreateSubdirectory(string name)
        {
            return device.GetDirectoryInfo(Directory.CreateDirectory(Path.Combine(FullName, name)).FullName);
        }
    }
}
