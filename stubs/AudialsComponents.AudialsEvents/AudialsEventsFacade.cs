// Stand-in for the host program's server-event hub: it keeps the listeners it is given; no server sends events here.
using System;
using System.Collections.Generic;
using jData.events;

namespace AudialsComponents.AudialsEvents
{
    public class AudialsEventsFacade
    {
        public static AudialsEventsFacade Instance { get; } = new AudialsEventsFacade();

        private readonly List<Action<AudialsAPIEventBase>> listeners = new List<Action<AudialsAPIEventBase>>();

        /// <summary>
        /// Adds a listener for the events of a functionality; a null resource means all of its resources.
        /// </summary>
        public void AddMessageListener(string functionality, string resource, Action<AudialsAPIEventBase> listener)
        {
            lock (listeners)
            {
                listeners.Add(listener);
            }
        }
    }
}
