// Stand-in for the host's music search module: the plugin a search result names is installed, searches find nothing and nothing is played.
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
    /// The installed search plugins. The host hands in only results of plugins it has, so the
    /// plugin a result names is known here.
    /// </summary>
    public class SearchPluginsStore
    {
        public SearchPluginInfo FindSearchPluginByName(string name)
        {
            return FindSearchPlugin(name);
        }

        /// <summary>
        /// Finds the plugin a search result came from, by the plugin's name or id.
        /// </summary>
        public SearchPluginInfo FindSearchPlugin(string source)
        {
            return string.IsNullOrEmpty(source) ? null : new SearchPluginInfo { Name = source, PluginId = source };
        }
    }
}
