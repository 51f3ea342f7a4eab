using System;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;
using MediaManager.IO;
using MediaManager.Utils;

namespace MediaManager.Model
{
    /// <summary>
    /// A file of a collection. Its identifier is the collection together with the normalized path.
    /// </summary>
    public abstract class FileBase : EntityBase
    {
        private Collection collection;
        private int collectionId;
        private string path;
        private NormalizedString normalizedPath;

        /// <summary>
        /// Parts of the file's path.
        /// </summary>
        public class PathInformation
        {
            public PathInformation(string path)
            {
                path = path ?? string.Empty;
                Name = System.IO.Path.GetFileName(path);
                NameWithoutExtension = System.IO.Path.GetFileNameWithoutExtension(path);
                Extension = System.IO.Path.GetExtension(path);
                DirectoryName = System.IO.Path.GetDirectoryName(path);
            }

            public string Name { get; }

            public string NameWithoutExtension { get; }

            /// <summary>
            /// With the leading dot, for example ".mp3"; empty when there is none.
            /// </summary>
            public string Extension { get; }

            public string DirectoryName { get; }
        }

        /// <summary>
        /// Store key of the collection; taken from <see cref="Collection"/> when it is set, so it
        /// is right even when the collection got its id after the file was created.
        /// </summary>
        public int Collection_Id
        {
            get => collection?.Id ?? collectionId;
            set => collectionId = value;
        }

        [XmlIgnore]
        public Collection Collection
        {
            get => collection;
            set
            {
                collection = value;
                if (value != null)
                {
                    collectionId = value.Id;
                }

                UpdateIdentifier();
            }
        }

        [XmlIgnore]
        public Device Device => Collection?.Device;

        public string Path
        {
            get => path;
            set
            {
                path = value;
                normalizedPath = null;
                UpdateIdentifier();
            }
        }

        [XmlIgnore]
        public NormalizedString NormalizedPath => normalizedPath ?? (normalizedPath = IdentifierUtils.GetIdentifier(Path));

        [XmlIgnore]
        public PathInformation PathInfo => new PathInformation(Path);

        /// <summary>
        /// Extension of the path with the leading dot.
        /// </summary>
        [XmlIgnore]
        public string Extension => System.IO.Path.GetExtension(Path ?? string.Empty);

        /// <summary>
        /// Size in bytes.
        /// </summary>
        public long Size { get; set; }

        /// <summary>
        /// Last change of the file on the device.
        /// </summary>
        public DateTime ModifiedTime { get; set; }

        /// <summary>
        /// When the file was last scanned (UTC).
        /// </summary>
        public DateTime ScanTime { get; set; }

        /// <summary>
        /// When the file came into the collection.
        /// </summary>
        public DateTime AddedTime { get; set; }

        public string Hash { get; set; }

        public FlagTypes Flags { get; set; }

        public TemporaryStates TemporaryStates { get; set; }

        /// <summary>
        /// The file on its device, reached through the device's IO.
        /// </summary>
        [XmlIgnore]
        public IFileInfo FileInfo => Device?.IO?.GetFile(Path);

        /// <summary>
        /// Copies all values of this file into a new entry, for example for a copy on another
        /// device. The caller sets the collection and the path of the copy afterwards.
        /// </summary>
        public virtual void CopyTo(FileBase target)
        {
            if (target == null)
            {
                return;
            }

            foreach (var property in GetStoredProperties(GetType()).Where(p => p.DeclaringType.IsInstanceOfType(target)))
            {
                property.SetValue(target, property.GetValue(this));
            }

            target.Collection = Collection;
            target.TemporaryStates = TemporaryStates;
        }

        protected override object ComputeIdentifier()
        {
            return IdentifierUtils.GetIdentifier(Collection, Path);
        }

        public override string ToString()
        {
            return Path;
        }
    }
}
