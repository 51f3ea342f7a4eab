// Stand-in for the portable-device library's file entry and track type: an entry is a file in the folder that a stand-in device presents.
using System;
using System.IO;

namespace MediaDevices
{
    public class MediaFileInfo
    {
        public string FullName { get; set; }
        public ulong Length { get; set; }
        public DateTime? CreationTime { get; set; }
        public DateTime? LastWriteTime { get; set; }
        public MediaFileAttributes Attributes { get; set; }

        public Stream OpenRead()
        {
            return File.OpenRead(FullName);
        }
    }

    /// <summary>
    /// A track kept on a portable device.
    /// </summary>
    public class Track
    {
    }
}
