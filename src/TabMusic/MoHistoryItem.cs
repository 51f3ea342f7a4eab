using BelsaTra.ArtistBrowser;
using MediaManager.ViewModel;

namespace MediaManager.TabMusic
{
    /// <summary>
    /// A step of the music tab's browsing history: besides the main item it keeps the view the tab
    /// showed, so going back to it restores that view.
    /// </summary>
    public class MoHistoryItem : HistoryItem
    {
        public MoHistoryItem(SearchProposalItem mainItem, ViewDisplayTypes tabType)
            : base(mainItem)
        {
            TabType = tabType;
        }

        /// <summary>
        /// The view of the music tab when the step was stored.
        /// </summary>
        public ViewDisplayTypes TabType { get; }
    }
}
