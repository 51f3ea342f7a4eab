// Stand-in for the host program's findings about an older installed version; none is found here unless a caller sets one.
namespace ManagedIO
{
    public static class ImportFromOlderVersion
    {
        /// <summary>
        /// Covers folder of the older version; null when there is none.
        /// </summary>
        public static string OldCoversFolder { get; set; }
    }
}
