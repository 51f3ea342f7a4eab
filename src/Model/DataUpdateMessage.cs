using System.Collections.Generic;
using System.Linq;
using MediaManager.Progress;

namespace MediaManager.Model
{
    /// <summary>
    /// Tells the data that entities changed: whether and when they are saved to the store, and
    /// whether the views are refreshed.
    /// </summary>
    public class DataUpdateMessage
    {
        public enum SaveMode
        {
            /// <summary>
            /// Not saved.
            /// </summary>
            Off,

            /// <summary>
            /// Saved after about a second, together with other changes.
            /// </summary>
            Soon,

            /// <summary>
            /// Saved at once; the sender waits until the save is done.
            /// </summary>
            Now
        }

        public DataUpdateMessage(params EntityBase[] entities)
        {
            Entities = entities ?? new EntityBase[0];
        }

        public DataUpdateMessage(IEnumerable<EntityBase> entities)
            : this(entities?.ToArray())
        {
        }

        public EntityBase[] Entities { get; }

        /// <summary>
        /// Saved soon unless set otherwise.
        /// </summary>
        public SaveMode SaveToDataBase { get; set; } = SaveMode.Soon;

        /// <summary>
        /// The views show the entities again; on unless set otherwise.
        /// </summary>
        public bool UpdateVms { get; set; } = true;

        /// <summary>
        /// Progress shown while the update and its save run.
        /// </summary>
        public ProgressItem Progress { get; set; }
    }
}
