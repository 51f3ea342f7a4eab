/*
 * Wraps the local file system as a device's IO layer. IsOnline probes the device's network share
 * roots with a time limit. GetFile and GetDirectory wrap FileInfo and DirectoryInfo objects in the
 * nested wrapper types. Every wrapper, including those made during enumeration or when asking for
 * a parent, is built through the two virtual Create…Wrapper factories, so a subclass that
 * overrides them gets its own wrapper types throughout a directory walk. Wrappers compare and hash
 * by a normalized form of their full path, so two wrappers for the same path are equal even when
 * they are separate objects.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using GalaSoft.MvvmLight.Messaging;
using MediaManager.Model;
using MediaManager.Utils;
using ManagedInterfaces;

namespace MediaManager.IO
{
    internal class LocalDeviceIO : DeviceIO
    {
        public LocalDeviceIO(Device device) : base(device) { }

        public override bool IsOnline
        {
            get
            {
                try
                {
                    // Only roots of UNC paths (starting with two backslashes) are collected; for
                    // example "\\server\share\a" and "\\server\share\b" both reduce to one root,
                    // "\\server\share", so it is checked once.
                    var rootPaths = new HashSet<string>();

                    foreach (RootDirectory d in RootDirectory.GetCleanedRootDirectories(Device.AllRootDirectories))
                    {
                        if (d.FullPath.StartsWith(@"\\"))
                        {
                            rootPaths.Add(Path.GetPathRoot(d.FullPath));
                        }
                    }

                    // A device with no network roots has nothing to probe and counts as online.
                    if (rootPaths.Count == 0) return true;

                    bool result = false;

                    // Directory.Exists runs on a background thread so a stalled network lookup
                    // cannot hold the caller; being a background thread, it also will not keep the
                    // process alive.
                    var thread = new Thread(() => { result = rootPaths.All(Directory.Exists); }) { IsBackground = true };

                    thread.Start();

                    // If the probe has not finished within 2000 ms, the device is reported offline
                    // whatever the thread later finds; otherwise the result is true only when
                    // every root exists.
                    return thread.Join(2000) && result;
                }
                catch (Exception e)
                {
                    // Any failure while gathering or probing roots is logged and treated as
                    // offline rather than thrown.
                    LogHelper.Error("LocalDeviceIO.IsOnline", e);
                    return false;
                }
            }
        }

        public override IFileInfo GetFile(string path)
        {
            return CreateFileInfoWrapper(new FileInfo(path));
        }

        public override IDirectoryInfo GetDirectory(string path)
        {
            return CreateDirectoryInfoWrapper(new DirectoryInfo(path));
        }

        /// <summary>
        /// Each wrapper in this class is created through this factory or its directory twin, so an
        /// override here changes the type of every file wrapper, including those made during
        /// enumeration.
        /// </summary>
        protected virtual FileInfoWrapper CreateFileInfoWrapper(FileInfo fileInfo, DirectoryInfoWrapper parent = null)
        {
            return new FileInfoWrapper(this, fileInfo, parent);
        }

        protected virtual DirectoryInfoWrapper CreateDirectoryInfoWrapper(DirectoryInfo directoryInfo, DirectoryInfoWrapper parent = null)
        {
            return new DirectoryInfoWrapper(this, directoryInfo, parent);
        }

        protected class FileInfoWrapper : IRealFileInfo
        {
            private readonly LocalDeviceIO deviceIO;
            private DirectoryInfoWrapper parent;

            private readonly NormalizedString normalizedPath;

            private string fileHash;

            public FileInfoWrapper(LocalDeviceIO deviceIO, FileInfo fileInfo, DirectoryInfoWrapper parent = null)
            {
                this.deviceIO = deviceIO;
                this.FileInfo = fileInfo;
                normalizedPath = fileInfo.FullName.ToNormalizedString();
                this.parent = parent;
            }

            public DeviceIO DeviceIO => deviceIO;

            public FileInfo FileInfo { get; }

            /// <summary>
            /// The parent wrapper is built on first use and cached; wrappers made by enumeration
            /// get their parent passed in and skip this step.
            /// </summary>
            public IDirectoryInfo Parent => parent ?? (parent = deviceIO.CreateDirectoryInfoWrapper(FileInfo.Directory));

            public virtual string Path => normalizedPath.Original;

            public string LocalPath => FileInfo.FullName;

            public long Length => FileInfo.Length;

            public DateTime CreatedTime => FileInfo.CreationTimeUtc;

            public DateTime LastModifiedTime => FileInfo.LastWriteTimeUtc;

            public bool Exists => FileInfo.Exists;

            public bool IsHidden => FileInfo.Attributes.HasFlag(FileAttributes.Hidden);

            public bool CanSeek => true;

            public bool CanOpenWriteStream => true;

            public bool CanOpenContainingFolder => true;

            public string FileHash
            {
                // The hash is computed by FileUtils on the first read and cached; the setter lets
                // a caller store a known hash, and storing null makes the next read compute it
                // again.
                get { return fileHash ?? (fileHash = FileUtils.BuildFileHash(this)); }

                set { fileHash = value; }
            }

            public void OpenContainingFolder()
            {
                string localPath = LocalPath;
                // The file must exist locally; explorer is started with /select so the file is
                // highlighted inside its folder.
                if (localPath == null || !File.Exists(localPath)) return;
                Process.Start("explorer.exe", $"/select, \"{localPath}\"");
            }

            public void Delete()
            {
                FileInfo.Delete();
            }

            public void MoveTo(string finalPath)
            {
                // The destination goes through GetFile first, so a subclass that rewrites paths
                // (such as a drive-relative path) resolves it to a real local path before the
                // move.
                FileInfo.MoveTo((deviceIO.GetFile(finalPath) as IRealFileInfo).LocalPath);
            }

            public Stream OpenRead(bool wholeFileNeeded)
            {
                // The flag is not used here; the stream is opened read-only and lets other readers
                // share the file.
                return FileInfo.Open(FileMode.Open, FileAccess.Read, FileShare.Read);
            }

            public Stream OpenWrite()
            {
                // OpenOrCreate keeps the existing content and length, so a caller that writes less
                // than the old length must truncate it, as UploadStream does.
                return FileInfo.Open(FileMode.OpenOrCreate, FileAccess.ReadWrite);
            }

            public void UploadStream(Stream stream)
            {
                using (Stream s = OpenWrite())
                {
                    // The upload replaces the whole content.
                    s.SetLength(0);
                    stream.CopyTo(s);
                }
            }

            public void CloseStream(Stream stream)
            {
                stream.Close();
            }

            public override string ToString()
            {
                return Path;
            }

            public override bool Equals(object obj)
            {
                // A reference match returns at once; otherwise two wrappers are equal when their
                // normalized paths match, which keeps Equals consistent with GetHashCode.
                if (base.Equals(obj))
                    return true;

                FileInfoWrapper info = obj as FileInfoWrapper;
                return info != null && normalizedPath == info.normalizedPath;
            }

            public override int GetHashCode()
            {
                return normalizedPath.GetHashCode();
            }
        }

        protected class DirectoryInfoWrapper : IRealDirectoryInfo
        {
            private readonly LocalDeviceIO deviceIO;
            private DirectoryInfoWrapper parent;

            private readonly NormalizedString normalizedPath;

            public DirectoryInfoWrapper(LocalDeviceIO deviceIO, DirectoryInfo directoryInfo, DirectoryInfoWrapper parent = null)
            {
                this.deviceIO = deviceIO;
                this.DirectoryInfo = directoryInfo;
                normalizedPath = directoryInfo.FullName.ToNormalizedString();
                this.parent = parent;
            }

            public DeviceIO DeviceIO => deviceIO;

            public DirectoryInfo DirectoryInfo { get; }

            public virtual string Path => normalizedPath.Original;

            public string LocalPath => DirectoryInfo.FullName;

            /// <summary>
            /// The parent is cached once found; at a drive root DirectoryInfo.Parent is null, so
            /// null is returned and the lookup is repeated on each call.
            /// </summary>
            public IDirectoryInfo Parent => parent ?? (parent = DirectoryInfo.Parent == null ? null : deviceIO.CreateDirectoryInfoWrapper(DirectoryInfo.Parent));

            public bool Exists => DirectoryInfo.Exists;

            public IEnumerable<IDirectoryInfo> EnumerateDirectories(string searchPattern = "*", SearchOption searchOption = SearchOption.TopDirectoryOnly)
            {
                try
                {
                    // Each child gets this wrapper as its parent, so its Parent needs no new
                    // lookup. Enumeration is lazy: only errors thrown by this first call fall into
                    // the catch, not errors raised later while the caller iterates.
                    return DirectoryInfo.EnumerateDirectories(searchPattern, searchOption).Select(d => deviceIO.CreateDirectoryInfoWrapper(d, this));
                }
                catch (Exception)
                {
                    // A directory that cannot be listed, for example one that is missing, yields
                    // an empty sequence instead of an exception.
                    return new IDirectoryInfo[0];
                }
            }

            public IEnumerable<IFileInfo> EnumerateFiles(string searchPattern = "*", SearchOption searchOption = SearchOption.TopDirectoryOnly)
            {
                try
                {
                    return DirectoryInfo.EnumerateFiles(searchPattern, searchOption).Select(f => deviceIO.CreateFileInfoWrapper(f, this));
                }
                catch (Exception)
                {
                    return new IFileInfo[0];
                }
            }

            public void Create()
            {
                DirectoryInfo.Create();
            }

            public IDirectoryInfo CreateSubDirectory(string name)
            {
                // Unlike enumerated children, the new subdirectory wrapper is not given this
                // wrapper as its parent, so its Parent is looked up when first asked for.
                return deviceIO.CreateDirectoryInfoWrapper(DirectoryInfo.CreateSubdirectory(name));
            }

            public void Delete()
            {
                DirectoryInfo.Delete();
            }

            public override string ToString()
            {
                return Path;
            }

            public override bool Equals(object obj)
            {
                if (base.Equals(obj))
                    return true;

                var info = obj as DirectoryInfoWrapper;
                return info != null && normalizedPath == info.normalizedPath;
            }

            public override int GetHashCode()
            {
                return normalizedPath.GetHashCode();
            }
        }
    }
}
