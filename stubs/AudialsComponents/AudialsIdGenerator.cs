// Stand-in for the host program's item ids, which carry the time the item was made (ticks, optionally after a prefix and '-').
using System;
using System.Globalization;

namespace AudialsComponents
{
    public static class AudialsIdGenerator
    {
        /// <summary>
        /// The time stamp for a new item.
        /// </summary>
        public static DateTime NewDate()
        {
            return DateTime.Now;
        }

        /// <summary>
        /// The time stored in an item id; DateTime.MinValue when the id holds none.
        /// </summary>
        public static DateTime ParseAudialsId(string id)
        {
            if (string.IsNullOrEmpty(id))
                return DateTime.MinValue;

            var ticksText = id.Substring(id.LastIndexOf('-') + 1);
            long ticks;
            if (long.TryParse(ticksText, NumberStyles.Integer, CultureInfo.InvariantCulture, out ticks) && ticks >= DateTime.MinValue.Ticks && ticks <= DateTime.MaxValue.Ticks)
                return new DateTime(ticks);

            DateTime date;
            return DateTime.TryParse(id, CultureInfo.InvariantCulture, DateTimeStyles.None, out date) ? date : DateTime.MinValue;
        }
    }
}
