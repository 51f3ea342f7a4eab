using System.Xml.Serialization;

namespace MediaManager.Model
{
    /// <summary>
    /// An artist of the music collection, keyed by its normalized name.
    /// </summary>
    public class Artist : EntityBase
    {
        private string name;

        public Artist()
        {
        }

        public Artist(NormalizedString name)
        {
            Name = name?.Original;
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

        /// <summary>
        /// Id of the artist in the music service; null while it is not known.
        /// </summary>
        public string Uid { get; set; }

        [XmlIgnore]
        public NormalizedString NormalizedName { get; private set; }

        protected override object ComputeIdentifier()
        {
            return NormalizedName;
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
