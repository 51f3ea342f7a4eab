// Stand-in for the host program's record of where a search result can be fetched from.
namespace jData.media
{
    public class ResolvingInformation
    {
        public string uniqueIdInSource { get; set; }
        public string url { get; set; }
        public string urlOfSourcePage { get; set; }
    }
}
