// Stand-in for the host program's per-functionality event channel: it keeps listeners and the known revision of each
// resource; no server sends events here.
using System;
using System.Collections.Generic;
using jData.events;

namespace AudialsComponents.AudialsEvents
{
    public class EventsManager
    {
        private readonly string functionality;
        private readonly List<Action<AudialsAPIEventBase>> listeners = new List<Action<AudialsAPIEventBase>>();
        private readonly Dictionary<string, long> revisions = new Dictionary<string, long>();

        public EventsManager(string functionality)
        {
            this.functionality = functionality;
        }

        public void AddMessageListener(string resource, Action<AudialsAPIEventBase> listener)
        {
            lock (listeners)
            {
                listeners.Add(listener);
            }
        }

        /// <summary>
        /// Records the revision of a resource; only later events would be passed on.
        /// </summary>
        public void SetRevision(string resource, long revision)
        {
            lock (revisions)
            {
                revisions[resource ?? string.Empty] = revision;
            }
        }
    }
}
