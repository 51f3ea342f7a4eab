using System.Xml.Serialization;
using MediaManager.Utils;

namespace MediaManager.Model
{
    /// <summary>
    /// A group of movies, audiobooks or other media: the files of one media type with the same
    /// artist to use (for example one series). Categories are built from the files and not stored.
    /// </summary>
    public class Category : EntityBase
    {
        public Category(MediaTypes mediaType, NormalizedString name)
        {
            MediaType = mediaType;
            Name = name?.Original;
            NormalizedName = name;
        }

        public MediaTypes MediaType { get; }

        public string Name { get; }

        [XmlIgnore]
        public NormalizedString NormalizedName { get; }

        protected override object ComputeIdentifier()
        {
            return IdentifierUtils.GetIdentifier(MediaType, NormalizedName);
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
