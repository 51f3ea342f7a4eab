// Stand-in for the host's overview page of the music search: it is never shown here, so it stays empty, and its top-hits searches find nothing.
using System.Collections.Generic;
using System.Threading.Tasks;
using Music;
using Wishlist;

namespace SearchMusic
{
    public class OverviewBusinessLogic_SearchTab : OverviewBusinessLogic
    {
        private readonly SearchMusicDataModel searchDataModel;

        public OverviewBusinessLogic_SearchTab(SearchMusicDataModel dataModel) : base(dataModel)
        {
            searchDataModel = dataModel;
        }

        public override bool IsOverviewTabSelected => searchDataModel.SelectedTab == SearchTabType.Overview;
        public override bool IsInitialized => true;
        public override bool ShouldPopulate => IsVisible && IsOverviewTabSelected;

        /// <summary>
        /// Asks the server for the most played tracks of a genre or of a temporary list.
        /// </summary>
        public class SimpleSearchOperation_Overview
        {
            public SimpleSearchOperation_Overview(SearchMusicDataModel dataModel, string name)
            {
                DataModel = dataModel;
                Name = name;
            }

            public SearchMusicDataModel DataModel { get; }
            public string Name { get; }

            /// <summary>
            /// Without a server the result holds no tracks.
            /// </summary>
            public Task<TopHitsResult> GetTopHitsOfGenreAsync(string genreUid)
            {
                return Task.FromResult(new TopHitsResult());
            }

            /// <summary>
            /// Without a server the result holds no tracks.
            /// </summary>
            public Task<TopHitsResult> GetTopHitsOfTemplistAsync(string templistUid)
            {
                return Task.FromResult(new TopHitsResult());
            }
        }
    }

    public class TopHitsResult
    {
        public List<jData.media.Track> tracks = new List<jData.media.Track>();
    }
}
