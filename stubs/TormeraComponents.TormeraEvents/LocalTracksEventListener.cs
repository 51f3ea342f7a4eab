// Stand-in for the host program's answer to the server's requests for local tracks; there is no server here to answer.
namespace TormeraComponents.TormeraEvents
{
    public class LocalTracksEventListener
    {
        /// <summary>
        /// Called when the server asks for the local tracks of a device.
        /// </summary>
        public void GetLocalTracksEvents(string deviceId)
        {
        }
    }
}
