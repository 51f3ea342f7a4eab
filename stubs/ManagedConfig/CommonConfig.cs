// Stand-in for the host program's shared settings, kept in memory: there is no previous program version here.
namespace ManagedConfig
{
    public class CommonConfig
    {
        public static CommonConfig Instance { get; } = new CommonConfig();

        /// <summary>
        /// Covers folder of a previous program version still to be taken over; empty when there is none.
        /// </summary>
        public string PreviousVersion_CoversFolder { get; set; } = string.Empty;
    }
}
