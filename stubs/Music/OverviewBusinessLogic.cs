// Stand-in for the host music module's overview page logic; the module's music tab derives its overview from it.
using BelsaTra.ArtistBrowser;
using NewArtistBrowser.Controls;
using NewArtistBrowser.ViewModel;

namespace Music
{
    public abstract class OverviewBusinessLogic
    {
        private bool isVisible;

        protected OverviewBusinessLogic(MusicDataModel dataModel)
        {
            DataModel = dataModel;
        }

        protected MusicDataModel DataModel { get; }

        /// <summary>
        /// The lists the overview page shows.
        /// </summary>
        public OverviewVm Vm { get; } = new OverviewVm();

        public abstract bool IsOverviewTabSelected { get; }
        public abstract bool IsInitialized { get; }

        /// <summary>
        /// Whether the page is shown now, so that filling it is worth the work.
        /// </summary>
        public abstract bool ShouldPopulate { get; }

        public virtual bool IsVisible
        {
            get { return isVisible; }
            set { isVisible = value; }
        }

        protected SearchProposalItem MainItemSelection => DataModel?.MainItemSelection;

        /// <summary>
        /// The kinds of content the page shows for the current main item.
        /// </summary>
        protected ContentTypes ContentType
        {
            get
            {
                switch (MainItemSelection)
                {
                    case ArtistProposal _:
                        return ContentTypes.TopHits | ContentTypes.Playlists | ContentTypes.Albums | ContentTypes.SimilarArtists;
                    case GenreProposal _:
                    case MultipleSelectionProposal _:
                    case SpecialProposal_MyMusic _:
                        return ContentTypes.TopHits | ContentTypes.Playlists | ContentTypes.Albums | ContentTypes.TopArtists;
                    case ArtistTrackProposal _:
                        return ContentTypes.Albums;
                    case SpecialProposal_TopCharts _:
                        return ContentTypes.TopHits;
                    default:
                        return 0;
                }
            }
        }

        /// <summary>
        /// Batches the changes of the result lists; here the results go to the view model at once,
        /// so there is none.
        /// </summary>
        protected OverviewCollectionChangedManager CollectionChangedManager { get; set; }

        /// <summary>
        /// Empties the page and fills it again for the current main item, when the page is ready
        /// and shown.
        /// </summary>
        public void PopulateOverviewData()
        {
            if (!IsInitialized || !ShouldPopulate)
                return;

            Vm.Clear();
            OnPopulateStarted();
        }

        protected virtual void OnPopulateStarted()
        {
        }

        protected virtual void PopulateTopHits(SearchProposalItem proposal, int limit)
        {
        }

        protected virtual void PopulatePlaylists(SearchProposalItem proposal, int limit)
        {
        }

        protected virtual void PopulateAlbums(SearchProposalItem proposal, int limit)
        {
        }

        protected virtual void PopulateTopArtists(SearchProposalItem proposal, int limit)
        {
        }

        protected virtual void PopulateSimilarArtists(ArtistProposal proposal, int limit)
        {
        }

        /// <summary>
        /// Fills the tracks of an expanded tile; returns whether there are more than shown.
        /// </summary>
        public virtual bool SetTileTracks(IOverviewParent parent, int limit)
        {
            return false;
        }

        public virtual void ExpandTopTrackIfNecessary(OverviewTrackItem newItem)
        {
        }
    }

    public class OverviewCollectionChangedManager
    {
        public void SyncResultsToVm()
        {
        }
    }
}
