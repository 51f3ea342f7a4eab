// Stand-in for the host program's local HTTP server that hands tracks to the user's other devices; it serves nothing here.
namespace AudialsComponents
{
    public class AnywhereHTTPServer
    {
        public static AnywhereHTTPServer Instance { get; } = new AnywhereHTTPServer();

        /// <summary>
        /// Address of the local server; empty, since none runs here.
        /// </summary>
        public string LocalHTTPServer => string.Empty;

        /// <summary>
        /// Starts serving a file under a track id; false, since no server runs here.
        /// </summary>
        public bool Start(string trackId, string filePath)
        {
            return false;
        }
    }
}
