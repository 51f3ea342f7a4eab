// Stand-in for the host program's artist-browser server requests; they go to AudialsServerBaseAPI's base address and give
// null without a server there.
using System.Collections.Generic;
using AudialsComponents.AudialsServerAPI;
using Newtonsoft.Json;

namespace TormeraItems
{
    public static class TormeraServerAPI
    {
        public static class ArtistBrowserAPI
        {
            public const string Functionality = "artistbrowser";

            /// <summary>
            /// The most played tracks of an artist, at most count; null when the request fails.
            /// </summary>
            public static TracksResultSet getTopTracksForArtist(string artistName, int count)
            {
                var parameters = System.Web.HttpUtility.ParseQueryString("");
                parameters.Add("artist", artistName);
                parameters.Add("count", count.ToString());

                return new TracksRequest(AudialsServerBaseAPI.GET(Functionality, "artistbrowser/toptracks", parameters)).Request() as TracksResultSet;
            }
        }

        private class TracksRequest : AudialsServerBaseAPI
        {
            public TracksRequest(AudialsServerBaseAPI apiBase)
                : base(apiBase)
            {
            }

            protected override dynamic ProcessJSON(string jsonString)
            {
                return JsonConvert.DeserializeObject<TracksResultSet>(jsonString);
            }
        }
    }

    /// <summary>
    /// A list of tracks sent by the server.
    /// </summary>
    public class TracksResultSet
    {
        public List<jData.media.Track> data { get; set; }
    }
}
