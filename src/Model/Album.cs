using System.Xml.Serialization;
using MediaManager.Utils;

namespace MediaManager.Model
{
    /// <summary>
    /// An album of the music collection, keyed by its artist together with its name, so the same
    /// album name under two artists gives two albums.
    /// </summary>
    public class Album : EntityBase
    {
        private string artistName;
        private string name;

        public Album()
        {
        }

        public Album(NormalizedString artistName, NormalizedString name)
        {
            ArtistName = artistName?.Original;
            Name = name?.Original;
        }

        /// <summary>
        /// The artist the album's files are grouped under (their artist to use).
        /// </summary>
        public string ArtistName
        {
            get => artistName;
            set
            {
                artistName = value;
                NormalizedArtistName = value.ToNormalizedString();
                UpdateIdentifier();
            }
        }

        public string Name
        {
            get => name;
            set
            {
                name = value;
                NormalizedName = value.ToNormalizedString();
                UpdateIdentifier();
            }
        }

        [XmlIgnore]
        public NormalizedString NormalizedArtistName { get; private set; }

        /// <summary>
        /// Id of the album in the music service; null while it is not known.
        /// </summary>
        public string Uid { get; set; }

        [XmlIgnore]
        public NormalizedString NormalizedName { get; private set; }

        protected override object ComputeIdentifier()
        {
            return IdentifierUtils.GetIdentifier(NormalizedArtistName, NormalizedName);
        }

        public override string ToString()
        {
            return string.IsNullOrEmpty(ArtistName) ? Name : $"{ArtistName} - {Name}";
        }
    }
}
