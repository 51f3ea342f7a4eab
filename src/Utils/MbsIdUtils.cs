namespace MediaManager.Utils
{
    /// <summary>
    /// Converts between the id a device has in the collection service (its MbsId) and the share
    /// id it is known by locally. The MbsId of a device is its share id with the prefix
    /// <see cref="Prefix"/>.
    /// </summary>
    internal static class MbsIdUtils
    {
        private const string Prefix = "mbs:";

        /// <summary>
        /// MbsId of this computer's collection, made from the share id of this installation.
        /// </summary>
        public static string GetMyDeviceMbsId(string shareId)
        {
            return string.IsNullOrEmpty(shareId) ? null : Prefix + shareId;
        }

        /// <summary>
        /// Share id of a device from its MbsId; an id without the prefix is already a share id.
        /// </summary>
        public static string GetDeviceId(string mbsId)
        {
            if (string.IsNullOrEmpty(mbsId))
            {
                return mbsId;
            }

            return mbsId.StartsWith(Prefix) ? mbsId.Substring(Prefix.Length) : mbsId;
        }

        /// <summary>
        /// Whether a device id (or MbsId) is the one of the search results device.
        /// </summary>
        public static bool IsSearchResults(this string deviceId)
        {
            return string.Equals(GetDeviceId(deviceId), Mbs.SearchResultsDevice.ID, System.StringComparison.OrdinalIgnoreCase);
        }
    }
}
