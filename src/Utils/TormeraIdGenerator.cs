using System;
using AudialsComponents;

namespace MediaManager.Utils
{
    /// <summary>
    /// Time stamps of the host's item ids: the added time of a file comes from the id the host gave
    /// the recording, and new files get the host's current time stamp.
    /// </summary>
    internal static class TormeraIdGenerator
    {
        /// <summary>
        /// The time stamp for a file added now.
        /// </summary>
        public static DateTime NewDate()
        {
            return AudialsIdGenerator.NewDate();
        }

        /// <summary>
        /// The time stored in a host item id; DateTime.MinValue when the id holds none.
        /// </summary>
        public static DateTime ParseTormeraId(string tormeraId)
        {
            return AudialsIdGenerator.ParseAudialsId(tormeraId);
        }
    }
}
