// Stand-in for the host program's server-event hub: it keeps the listener it is given, and no server sends events here.
using System;

namespace TormeraComponents.TormeraEvents
{
    public class TormeraEventsFacade
    {
        public static TormeraEventsFacade Instance { get; } = new TormeraEventsFacade();

        Action<string> getLocalTracksListener;

        /// <summary>
        /// Sets the listener called with a device id when the server asks for that device's local tracks.
        /// </summary>
        public void setGetLocalTracksEventsListener(Action<string> listener)
        {
            getLocalTracksListener = listener;
        }
    }
}
