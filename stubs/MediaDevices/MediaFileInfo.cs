// Stand-in for the portable-device library's file entry and track type: no portable device exists here, so no entry is ever handed out.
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
            throw new IOException($"'{FullName}' is on a portable device that is not connected");
        }
    }

    /// <summary>
    /// A track kept on a portable device.
    /// </summary>
    public class Track
    {
    }
}
