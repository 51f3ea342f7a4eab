using System;

namespace MediaManager.Utils
{
    /// <summary>
    /// Conversions between <see cref="DateTime"/> and Unix time (seconds since 1970-01-01 UTC).
    /// </summary>
    public static class UnixTimeUtils
    {
        private static readonly DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// 0 gives the epoch itself, which callers treat as "no time".
        /// </summary>
        public static DateTime UnixTimeToDateTime(long unixTime)
        {
            return epoch.AddSeconds(unixTime);
        }

        /// <summary>
        /// Local times are converted to UTC first; an unspecified kind counts as UTC.
        /// </summary>
        public static long DateTimeToUnixTime(this DateTime dateTime)
        {
            if (dateTime.Kind == DateTimeKind.Local)
            {
                dateTime = dateTime.ToUniversalTime();
            }

            return (long)Math.Floor((dateTime - epoch).TotalSeconds);
        }
    }
}
