// Stand-in for the host program's session requests; they go through AudialsServerBaseAPI and fail without a server at its base address.
using System.Collections.Generic;

namespace AudialsComponents.AudialsServerAPI
{
    public class SessionAPI : AudialsServerBaseAPI
    {
        public const string Functionality = "session";

        private SessionAPI(AudialsServerBaseAPI apiBase)
            : base(apiBase)
        {
        }

        /// <summary>
        /// Tells the server whether this computer serves its tracks to the user's other devices, and
        /// where its local server is reached; false when the request fails.
        /// </summary>
        public static bool setServingClientCapability(bool canServe, string deviceId, string deviceName, string localServer)
        {
            var data = new Dictionary<string, object>
            {
                { "canServe", canServe },
                { "deviceId", deviceId },
                { "deviceName", deviceName },
                { "localServer", localServer }
            };
            var api = new SessionAPI(POST(Functionality, "session/servingclient", data));
            api.Request();
            return api.Error == null;
        }
    }
}
