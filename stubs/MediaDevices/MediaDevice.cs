// Stand-in for the portable-device library (Windows Portable Devices): no portable device exists here, so none is ever found.
using System;
using System.Collections.Generic;
using System.IO;

namespace MediaDevices
{
    public class MediaDevice
    {
        private MediaDevice()
        {
        }

        public string DeviceId { get; private set; }
        public string FriendlyName { get; private set; }
        public string Model { get; private set; }

        /// <summary>
        /// Lists the connected portable devices: there are none here.
        /// </summary>
        public static IEnumerable<MediaDevice> GetDevices()
        {
            return new MediaDevice[0];
        }

        public void Connect()
        {
            throw NotConnected();
        }

        public MediaDriveInfo[] GetDrives()
        {
            throw NotConnected();
        }

        public MediaDirectoryInfo GetRootDirectory()
        {
            throw NotConnected();
        }

        public MediaDirectoryInfo GetDirectoryInfo(string path)
        {
            throw NotConnected();
        }

        public MediaFileInfo GetFileInfo(string path)
        {
            throw NotConnected();
        }

        public bool FileExists(string path)
        {
            return false;
        }

        public bool DirectoryExists(string path)
        {
            return false;
        }

        public void CreateDirectory(string path)
        {
            throw NotConnected();
        }

        public void DeleteDirectory(string path, bool recursive)
        {
            throw NotConnected();
        }

        public void DeleteFile(string path)
        {
            throw NotConnected();
        }

        public void Rename(string path, string newName)
        {
            throw NotConnected();
        }

        public void UploadFile(Stream source, string path)
        {
            throw NotConnected();
        }

        private Exception NotConnected()
        {
            return new IOException($"The portable device '{FriendlyName}' is not connected");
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
        public string FullName { get; set; }
        public MediaDirectoryInfo Parent { get; set; }

        public IEnumerable<MediaDirectoryInfo> EnumerateDirectories(string searchPattern, SearchOption searchOption)
        {
            return new MediaDirectoryInfo[0];
        }

        public IEnumerable<MediaFileInfo> EnumerateFiles(string searchPattern, SearchOption searchOption)
        {
            return new MediaFileInfo[0];
        }

        public MediaDirectoryInfo CreateSubdirectory(string name)
        {
            throw new IOException($"'{FullName}' is on a portable device that is not connected");
        }
    }
}
