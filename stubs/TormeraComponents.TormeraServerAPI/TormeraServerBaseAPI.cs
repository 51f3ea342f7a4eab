// Stand-in for the host program's server access: no server session is ever opened here.
namespace TormeraComponents.TormeraServerAPI
{
    public class TormeraServerBaseAPI
    {
        /// <summary>
        /// The session opened with the server, or null while there is none (always, here).
        /// </summary>
        public static ServerSession GetCurrentSession()
        {
            return null;
        }
    }

    /// <summary>
    /// A session opened with the server.
    /// </summary>
    public class ServerSession
    {
        public string TormeraSessionID { get; set; }
    }
}
