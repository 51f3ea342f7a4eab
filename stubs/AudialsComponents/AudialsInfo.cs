// Stand-in for the host program's product information: an unlicensed (freeware) copy on a computer without iTunes.
namespace AudialsComponents
{
    public class AudialsInfo
    {
        public static AudialsInfo Instance { get; } = new AudialsInfo();

        /// <summary>
        /// No licence is present here, so the freeware limits apply.
        /// </summary>
        public bool IsAudialsFreeware => true;

        public bool IsITunesInstalled => false;
    }
}
