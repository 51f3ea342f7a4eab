using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;

namespace MediaManager.Model
{
    /// <summary>
    /// Additional values of a media file that only some files have (recording, conversion, search
    /// and video details). Each kind is a set of its own in the store; an info that holds only
    /// default values is not stored. It is keyed by the id of its media file.
    /// </summary>
    public abstract class MediaFileInfo : EntityBase
    {
        private static readonly ConcurrentDictionary<Type, MediaFileInfo> defaults = new ConcurrentDictionary<Type, MediaFileInfo>();

        private MediaFile mediaFile;
        private int mediaFileId;

        /// <summary>
        /// Store key of the media file; taken from <see cref="MediaFile"/> when it is set, so an
        /// info written after its new file got its id refers to that id.
        /// </summary>
        public int MediaFileId
        {
            get => mediaFile?.Id ?? mediaFileId;
            set
            {
                mediaFileId = value;
                UpdateIdentifier();
            }
        }

        /// <summary>
        /// The media file the info belongs to. Setting it also makes the info the file's info of
        /// this kind.
        /// </summary>
        [XmlIgnore]
        public MediaFile MediaFile
        {
            get => mediaFile;
            set
            {
                mediaFile = value;
                if (value != null)
                {
                    mediaFileId = value.Id;
                    value.SetInfo(this);
                }

                UpdateIdentifier();
                OnMediaFileChanged();
            }
        }

        /// <summary>
        /// True when every stored value equals the value of a new info of the same kind.
        /// </summary>
        [XmlIgnore]
        public bool IsDefault
        {
            get
            {
                var defaultInfo = defaults.GetOrAdd(GetType(), t => (MediaFileInfo)Activator.CreateInstance(t));
                return GetStoredProperties(GetType())
                    .Where(p => p.Name != nameof(MediaFileId))
                    .All(p => Equals(p.GetValue(this), p.GetValue(defaultInfo)));
            }
        }

        /// <summary>
        /// Called after <see cref="MediaFile"/> was set, so that infos held by this one follow it.
        /// </summary>
        protected virtual void OnMediaFileChanged()
        {
        }

        /// <summary>
        /// The media file id is not merged; the target stays with its own file.
        /// </summary>
        protected override bool IsMerged(PropertyInfo property, object value)
        {
            return property.Name != nameof(MediaFileId);
        }

        protected override object ComputeIdentifier()
        {
            return MediaFileId;
        }
    }
}
