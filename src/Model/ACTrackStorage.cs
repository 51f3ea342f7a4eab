using System.Xml.Serialization;

namespace MediaManager.Model
{
    /// <summary>
    /// A track cut from a recorded stream (<see cref="ACStreamStorage"/>).
    /// </summary>
    public class ACTrackStorage : EntityBase
    {
        private ACStreamStorage acStreamStorage;
        private int acStreamStorageId;

        /// <summary>
        /// Store key of the stream; taken from <see cref="ACStreamStorage"/> when it is set.
        /// </summary>
        public int ACStreamStorageId
        {
            get => acStreamStorage?.Id ?? acStreamStorageId;
            set => acStreamStorageId = value;
        }

        [XmlIgnore]
        public ACStreamStorage ACStreamStorage
        {
            get => acStreamStorage;
            set
            {
                acStreamStorage = value;
                if (value != null)
                {
                    acStreamStorageId = value.Id;
                }
            }
        }

        /// <summary>
        /// The store id once the track is stored; before that the track itself.
        /// </summary>
        protected override object ComputeIdentifier()
        {
            return Id != 0 ? (object)Id : this;
        }
    }
}
