// Stand-in for the host's music module: it holds the selected main item and has the module's music tab show it.
using System.Collections.Generic;
using System.Linq;
using BelsaTra.ArtistBrowser;
using jData.media;
using ManagedInterfaces;
using Music;

namespace TormeraComponents.MM
{
    public class MusicBusinessLogic
    {
        public static MusicBusinessLogic Instance { get; } = new MusicBusinessLogic();

        public MusicDataModel DataModel { get; } = new MusicDataModel();

        /// <summary>
        /// The tab that shows the main item: the module's music tab, the only one here.
        /// </summary>
        public IMusicChildBusinessLogic CurrentChildBusinessLogic
            => (MediaManager.MoManager.Instance as IMediaManager)?.MusicTabBusinessLogic as IMusicChildBusinessLogic;

        /// <summary>
        /// Makes the proposal the main item and has the tab show it; with addToHistory the new
        /// main item is also stored in the history.
        /// </summary>
        public void SetMainItem(SearchProposalItem proposal, bool addToHistory)
        {
            DataModel.MainItemSelection = proposal;
            ApplyMainItemSelection();

            if (addToHistory)
                DataModel.StoreCurrentHistoryItem(false);
        }

        /// <summary>
        /// Asks the tab whether the main item finds anything; if so the tab selects it and fills
        /// its overview, otherwise the tab shows that nothing was found.
        /// </summary>
        public void ApplyMainItemSelection()
        {
            var child = CurrentChildBusinessLogic;
            var mainItem = DataModel.MainItemSelection;
            if (child == null || mainItem == null)
                return;

            if (!child.IsMainItemValid(mainItem, out _))
            {
                DataModel.IsMainItemValid = false;
                child.OnInvalidMainItem();
                return;
            }

            DataModel.IsMainItemValid = true;
            child.ApplyMainItemSelection();
            child.OverviewBusinessLogic?.PopulateOverviewData();
        }

        /// <summary>
        /// Every proposal of the results; the server would add its own, there is none here.
        /// </summary>
        public IEnumerable<ExtendableData> GetAllProposals(SearchProposalResults results)
        {
            return results.artists.Cast<ExtendableData>()
                .Concat(results.genres)
                .Concat(results.albums)
                .Concat(results.tracks)
                .Concat(results.tracksForAnyArtist);
        }
    }
}
