// Stand-in for the host program's requests on the user's media indexes; they go through AudialsServerBaseAPI and fail
// (null reply) without a server at its base address.
using System.Threading.Tasks;
using jData.media;
using Newtonsoft.Json;

namespace AudialsComponents.AudialsServerAPI
{
    public class UserMediaAPI : AudialsServerBaseAPI
    {
        public const string Functionality = "usermedia";

        private readonly System.Type replyType;

        private UserMediaAPI(AudialsServerBaseAPI apiBase, System.Type replyType = null)
            : base(apiBase)
        {
            this.replyType = replyType;
        }

        /// <summary>
        /// The server index of a device; null when the request fails.
        /// </summary>
        public static async Task<Index> getIndexAsync(string deviceId)
        {
            var api = new UserMediaAPI(GET(Functionality, "usermedia/index/" + deviceId), typeof(Index));
            return await api.RequestAsync() as Index;
        }

        /// <summary>
        /// Sends an index; full replaces the server's index, otherwise only the differences are applied.
        /// The reply is an UploadIndexResponse.
        /// </summary>
        public static UserMediaAPI uploadIndex(string deviceId, Index index, bool full)
        {
            return new UserMediaAPI(POST(Functionality, "usermedia/index/" + deviceId + (full ? "/full" : "/partial"), index), typeof(UploadIndexResponse));
        }

        /// <summary>
        /// Asks the server to have the device's index brought up to date.
        /// </summary>
        public static UserMediaAPI refreshIndex(string deviceId)
        {
            return new UserMediaAPI(POST(Functionality, "usermedia/index/" + deviceId + "/refresh"));
        }

        /// <summary>
        /// Sets the index state of a device; false when the request fails.
        /// </summary>
        public static bool setIndexState(string deviceId, DeviceIndexState state)
        {
            var api = new UserMediaAPI(POST(Functionality, "usermedia/index/" + deviceId + "/state/" + state));
            api.Request();
            return api.Error == null;
        }

        protected override dynamic ProcessJSON(string jsonString)
        {
            return replyType == null ? base.ProcessJSON(jsonString) : JsonConvert.DeserializeObject(jsonString, replyType);
        }
    }
}
