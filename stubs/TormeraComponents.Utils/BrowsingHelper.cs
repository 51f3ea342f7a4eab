// Stand-in for the host program's web browsing helper: no browser is opened and no outside address is contacted.
namespace TormeraComponents.Utils
{
    public static class BrowsingHelper
    {
        public static void openUrl(string url)
        {
        }

        public static void SearchOnGoogleForArtist(string artistName)
        {
        }

        public static void SearchOnWikipediaForArtist(string artistName)
        {
        }
    }
}
