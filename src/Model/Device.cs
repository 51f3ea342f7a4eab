using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using MediaManager.IO;

namespace MediaManager.Model
{
    /// <summary>
    /// A place that holds a collection: the PC, a USB drive, a portable player, a cloud storage, the
    /// search results, ... Audio and video files are saved below the base folders after the rules
    /// set for each media type; further input folders are only scanned.
    /// </summary>
    public class Device
    {
        private RootDirectory audioBaseFolder;
        private RootDirectory videoBaseFolder;
        private DeviceIO io;

        /// <summary>
        /// Where files of one media type are saved below the base folder, and after which rule
        /// they are named.
        /// </summary>
        public class OutputFolder
        {
            /// <summary>
            /// Folder relative to the base folder.
            /// </summary>
            public string Path { get; set; }

            public string RuleName { get; set; }
        }

        public Device()
        {
            // Every audio and video media type starts with its own folder below the base folder.
            foreach (var mediaType in Enum.GetValues(typeof(MediaTypes)).Cast<MediaTypes>().Where(t => t.IsAudio() || t.IsVideo()))
            {
                OutputFolders[mediaType] = new OutputFolder { Path = GetDefaultFolderName(mediaType) };
            }
        }

        public string Id { get; set; }

        public string Name { get; set; }

        public DeviceTypes Type { get; set; }

        /// <summary>
        /// Id of the device in the collection service.
        /// </summary>
        public string MbsId { get; set; }

        public bool IsEnabled { get; set; } = true;

        public bool IsVisible { get; set; } = true;

        /// <summary>
        /// The device editor shows the expert settings.
        /// </summary>
        public bool IsExpert { get; set; }

        /// <summary>
        /// Files that are no longer found on the device are removed from the collection.
        /// </summary>
        public bool RemoveOldFiles { get; set; } = true;

        /// <summary>
        /// Audio files are all saved after <see cref="MusicSimpleRuleName"/> directly below the
        /// audio base folder instead of after the per-media-type output folders.
        /// </summary>
        public bool HasSimpleCfgAudio { get; set; } = true;

        /// <summary>
        /// Video files are all saved after <see cref="MoviesSimpleRuleName"/> directly below the
        /// video base folder instead of after the per-media-type output folders.
        /// </summary>
        public bool HasSimpleCfgVideo { get; set; } = true;

        public string MusicSimpleRuleName { get; set; }

        public string MoviesSimpleRuleName { get; set; }

        public bool ReapplyRulesWhenTagsChanged { get; set; }

        public bool ReapplyRulesWhenFilesChanged { get; set; }

        /// <summary>
        /// Settings of the storage plugin behind the device.
        /// </summary>
        public string ExtraSettings { get; set; }

        /// <summary>
        /// Folder below which audio files are saved; a folder of unknown kind counts as music.
        /// </summary>
        public RootDirectory AudioBaseFolder
        {
            get => audioBaseFolder;
            set
            {
                if (value != null && value.Type == RootDirectory.Types.All)
                {
                    value.Type = RootDirectory.Types.Music;
                }

                audioBaseFolder = value;
            }
        }

        /// <summary>
        /// Folder below which video files are saved; a folder of unknown kind counts as movies.
        /// </summary>
        public RootDirectory VideoBaseFolder
        {
            get => videoBaseFolder;
            set
            {
                if (value != null && value.Type == RootDirectory.Types.All)
                {
                    value.Type = RootDirectory.Types.Movies;
                }

                videoBaseFolder = value;
            }
        }

        /// <summary>
        /// Further folders whose files belong to the collection.
        /// </summary>
        public List<RootDirectory> OtherInputFolders { get; } = new List<RootDirectory>();

        /// <summary>
        /// Output folder and rule for each audio and video media type.
        /// </summary>
        [XmlIgnore]
        public Dictionary<MediaTypes, OutputFolder> OutputFolders { get; } = new Dictionary<MediaTypes, OutputFolder>();

        /// <summary>
        /// The base folders and the other input folders.
        /// </summary>
        [XmlIgnore]
        public IEnumerable<RootDirectory> AllRootDirectories => new[] { AudioBaseFolder, VideoBaseFolder }.Concat(OtherInputFolders).Where(d => d != null);

        [XmlIgnore]
        public Collection Collection { get; set; }

        /// <summary>
        /// File access for the device, made for its type on first use.
        /// </summary>
        [XmlIgnore]
        public DeviceIO IO => io ?? (io = DeviceIO.Factory?.CreateNew(this));

        public virtual bool IsOnline => IO?.IsOnline ?? false;

        public bool IsEnabledAndOnline => IsEnabled && IsOnline;

        /// <summary>
        /// Nothing can be written to the device: discs, fixed folders, remote collections and the
        /// search results.
        /// </summary>
        public virtual bool IsReadOnly
        {
            get
            {
                switch (Type)
                {
                    case DeviceTypes.ImmutableDirectory:
                    case DeviceTypes.OfflineCd:
                    case DeviceTypes.OfflineDvd:
                    case DeviceTypes.OfflineCustom:
                    case DeviceTypes.Anywhere:
                    case DeviceTypes.SearchResults:
                        return true;
                    default:
                        return false;
                }
            }
        }

        /// <summary>
        /// The device's files are real files on a local disk (the PC, a USB drive, a folder).
        /// </summary>
        public bool IsReal
        {
            get
            {
                switch (Type)
                {
                    case DeviceTypes.PC:
                    case DeviceTypes.Fix:
                    case DeviceTypes.Removable:
                    case DeviceTypes.Usb:
                    case DeviceTypes.SDCard:
                    case DeviceTypes.MassStorage:
                    case DeviceTypes.Directory:
                    case DeviceTypes.ImmutableDirectory:
                        return true;
                    default:
                        return false;
                }
            }
        }

        /// <summary>
        /// Drops what was made for the old id and type (the file access), after the device editor
        /// changed them.
        /// </summary>
        public void Reset()
        {
            io = null;
        }

        /// <summary>
        /// The root directory the path lies in, and the media type that the output folder holding
        /// the path gives (None when the path is in no output folder or the simple configuration is
        /// used).
        /// </summary>
        public RootDirectory GetRootDirectory(string path, out MediaTypes mediaType)
        {
            var normalizedPath = path.ToNormalizedString();
            mediaType = MediaTypes.None;

            var rootDirectory = GetRootDirectory(normalizedPath);
            if (rootDirectory == null)
            {
                return null;
            }

            var useOutputFolders = rootDirectory == AudioBaseFolder && !HasSimpleCfgAudio
                || rootDirectory == VideoBaseFolder && !HasSimpleCfgVideo;
            if (useOutputFolders)
            {
                var isAudio = rootDirectory == AudioBaseFolder;
                var match = OutputFolders
                    .Where(p => (isAudio ? p.Key.IsAudio() : p.Key.IsVideo()) && !string.IsNullOrEmpty(p.Value?.Path))
                    .Select(p => new { p.Key, Folder = new RootDirectory(System.IO.Path.Combine(rootDirectory.FullPath, p.Value.Path)) })
                    .Where(p => p.Folder.Contains(normalizedPath))
                    .OrderByDescending(p => p.Folder.NormalizedPath.Normalized.Length)
                    .FirstOrDefault();
                if (match != null)
                {
                    mediaType = match.Key;
                }
            }

            return rootDirectory;
        }

        /// <summary>
        /// The innermost root directory the path lies in; null when there is none.
        /// </summary>
        internal virtual RootDirectory GetRootDirectory(NormalizedString path)
        {
            return AllRootDirectories
                .Where(d => d.Contains(path))
                .OrderByDescending(d => d.NormalizedPath.Normalized.Length)
                .FirstOrDefault();
        }

        private static string GetDefaultFolderName(MediaTypes mediaType)
        {
            switch (mediaType)
            {
                case MediaTypes.MusicWmv:
                case MediaTypes.MoeMusicMovies:
                    return "Music Videos";
                case MediaTypes.Stream:
                    return "Streams";
                case MediaTypes.Playlist:
                case MediaTypes.PlaylistAudio:
                    return "Playlists";
                case MediaTypes.Lyrics:
                    return "Lyrics";
                case MediaTypes.AudioBook:
                case MediaTypes.AudioBookRecording:
                    return "Audiobooks";
                case MediaTypes.Mae:
                    return "Other Audio";
                case MediaTypes.VideoWmv:
                case MediaTypes.VideoMp4:
                case MediaTypes.MoeMaeMovies:
                    return "Movies";
                default:
                    return "Music";
            }
        }

        public override string ToString()
        {
            return $"{Name} ({Id})";
        }
    }
}
