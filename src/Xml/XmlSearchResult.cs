using System.Xml.Serialization;
using jData.media;
using SearchMusic;

namespace MediaManager.Xml
{
    /// <summary>
    /// Serialized form of a music search result, kept with a search-result file (MusicSearch.ResultXml)
    /// so that the file can be played or fetched again later through the plugin that found it.
    /// </summary>
    [XmlRoot("SearchResult")]
    public class XmlSearchResult
    {
        [XmlAttribute]
        public string PluginName { get; set; }

        [XmlAttribute]
        public string PluginId { get; set; }

        /// <summary>
        /// 1 for a plugin the user added, 0 for one that came with the program.
        /// </summary>
        [XmlAttribute]
        public int IsUserPlugin { get; set; }

        /// <summary>
        /// Where the plugin fetches the track from.
        /// </summary>
        public ResolvingInformation ResolvingInformation { get; set; } = new ResolvingInformation();

        /// <summary>
        /// Takes what is needed to fetch the track again from the search result; the plugin
        /// fields are set by the caller, who knows the plugin.
        /// </summary>
        public static XmlSearchResult CreateXmlSearchResult(SearchResultData searchResultData)
        {
            var track = searchResultData?.ListItemData as TrackSearchResult;
            var resolvingInformation = track?.resolvingInformation;

            return new XmlSearchResult
            {
                PluginName = searchResultData?.Plugin?.Name,
                PluginId = searchResultData?.Plugin?.PluginId,
                IsUserPlugin = searchResultData?.Plugin?.IsUserPlugin == true ? 1 : 0,
                ResolvingInformation = resolvingInformation == null
                    ? new ResolvingInformation()
                    : new ResolvingInformation
                    {
                        uniqueIdInSource = resolvingInformation.uniqueIdInSource,
                        url = resolvingInformation.url,
                        urlOfSourcePage = resolvingInformation.urlOfSourcePage
                    }
            };
        }
    }
}
