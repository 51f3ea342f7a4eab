// Stand-in for the host's music search module: no search plugins are installed, searches find nothing and nothing is played.
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AudialsComponents;
using BelsaTra.ArtistBrowser;
using Music;
using Wishlist;

namespace SearchMusic
{
    public class SearchMusicBusinessLogic : WishesAndSearchBusinessLogicBase
    {
        public SearchMusicBusinessLogic()
        {
            OverviewBusinessLogic = new OverviewBusinessLogic_SearchTab(DataModel);
        }

        public SearchMusicDataModel DataModel { get; } = new SearchMusicDataModel();

        /// <summary>
        /// The overview page of the search.
        /// </summary>
        public OverviewBusinessLogic OverviewBusinessLogic { get; }

        public SearchPluginsStore PluginsStore { get; } = new SearchPluginsStore();

        /// <summary>
        /// Plays a search result through its plugin; there is no player here, so nothing is played.
        /// </summary>
        public bool playSearchResult(SearchResultData searchResult)
        {
            return false;
        }

        /// <summary>
        /// Hands the local library to the server as a temporary list, so that top hits can be
        /// asked for it; without a server there is nothing to send.
        /// </summary>
        public static Task CreateTemplistFromLocalMusicAsync(SpecialProposal_MyMusic proposal)
        {
            return Task.FromResult(0);
        }
    }

    public class SearchMusicDataModel : MusicDataModel
    {
        private SearchTabType selectedTab = SearchTabType.DirTree;

        /// <summary>
        /// The page of the search the user looks at.
        /// </summary>
        public SearchTabType SelectedTab
        {
            get { return selectedTab; }
            set { SetAndNotify(ref selectedTab, value); }
        }
    }

    /// <summary>
    /// The installed search plugins; none are installed here.
    /// </summary>
    public class SearchPluginsStore
    {
        private readonly List<SearchPluginInfo> plugins = new List<SearchPluginInfo>();

        public SearchPluginInfo FindSearchPluginByName(string name)
        {
            return plugins.FirstOrDefault(p => p.Name == name);
        }

        /// <summary>
        /// Finds the plugin a search result came from, by the plugin's name or id.
        /// </summary>
        public SearchPluginInfo FindSearchPlugin(string source)
        {
            return plugins.FirstOrDefault(p => p.Name == source || p.PluginId == source);
        }
    }
}
