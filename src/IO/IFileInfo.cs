using System;
using System.IO;

namespace MediaManager.IO
{
    /// <summary>
    /// One file on a device, whatever storage holds it.
    /// </summary>
    public interface IFileInfo
    {
        DeviceIO DeviceIO { get; }
        IDirectoryInfo Parent { get; }
        string Path { get; }
        long Length { get; }
        DateTime CreatedTime { get; }
        DateTime LastModifiedTime { get; }
        bool Exists { get; }
        bool IsHidden { get; }

        /// <summary>
        /// False when the stream given by OpenRead can only be read forward.
        /// </summary>
        bool CanSeek { get; }

        /// <summary>
        /// False when the file can only be replaced through UploadStream.
        /// </summary>
        bool CanOpenWriteStream { get; }
        bool CanOpenContainingFolder { get; }

        /// <summary>
        /// Hash of the file content, computed on first use unless set.
        /// </summary>
        string FileHash { get; set; }

        void OpenContainingFolder();
        void Delete();
        void MoveTo(string finalPath);
        Stream OpenRead(bool wholeFileNeeded);
        Stream OpenWrite();
        void UploadStream(Stream stream);
        void CloseStream(Stream stream);
    }
}
