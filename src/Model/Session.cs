using System;

namespace MediaManager.Model
{
    /// <summary>
    /// A recording session, for example the recordings made for one wishlist. Files refer to it by
    /// its id.
    /// </summary>
    public class Session : EntityBase
    {
        public string Name { get; set; }

        public SourceType SourceType { get; set; }

        public DateTime StartTime { get; set; }

        public DateTime EndTime { get; set; }

        /// <summary>
        /// The store id once the session is stored; before that the session itself, so that new
        /// sessions never share a key.
        /// </summary>
        protected override object ComputeIdentifier()
        {
            return Id != 0 ? (object)Id : this;
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
