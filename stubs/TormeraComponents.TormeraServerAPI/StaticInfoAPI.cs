// Stand-in for the host program's static-info server requests: no static-info server is reached here, so nothing is known.
using System.Collections.Generic;

namespace TormeraComponents.TormeraServerAPI
{
    public static class StaticInfoAPI
    {
        /// <summary>
        /// Twitter (Key) and Facebook (Value) address of an artist; both null when unknown, as here.
        /// </summary>
        public static KeyValuePair<string, string> GetArtistTwitterAndFacebook(string artistUid)
        {
            return new KeyValuePair<string, string>(null, null);
        }
    }
}
