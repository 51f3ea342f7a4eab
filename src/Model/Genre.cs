/*
 * Keeps a genre whose identifier is its normalized name: setting Name recomputes NormalizedName
 * and refreshes the identifier that ComputeIdentifier reads.
 */
using System.Xml.Serialization;

namespace MediaManager.Model
{
    /// <summary>
    /// A genre of the music collection, keyed by its normalized name.
    /// </summary>
    public class Genre : EntityBase
    {
        private string name;

        public Genre()
        {
        }

        public Genre(NormalizedString name)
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
                // Runs after NormalizedName is assigned, because ComputeIdentifier returns
                // NormalizedName; in the other order the identifier would still hold the previous
                // name.
                UpdateIdentifier();
            }
        }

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
