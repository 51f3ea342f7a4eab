// Stand-in for the host music module's data model: the main item the user has selected (an artist, a genre, "my music", ...) and the browsing history.
using System;
using System.Collections.Generic;
using System.Linq;
using BelsaTra.ArtistBrowser;
using ManagedInterfaces;

namespace Music
{
    public class MusicDataModel : BindableObject
    {
        private readonly List<HistoryItem> history = new List<HistoryItem>();
        private SearchProposalItem mainItemSelection;
        private bool isMainItemValid = true;

        /// <summary>
        /// Raised after the main item has changed.
        /// </summary>
        public event EventHandler<MainItemSelectionChangedEventArgs> MainItemSelectionChanged;

        public SearchProposalItem MainItemSelection
        {
            get { return mainItemSelection; }
            set
            {
                if (ReferenceEquals(mainItemSelection, value))
                    return;

                mainItemSelection = value;
                Notify(nameof(MainItemSelection));
                MainItemSelectionChanged?.Invoke(this, new MainItemSelectionChangedEventArgs(value));
            }
        }

        /// <summary>
        /// False while the main item finds no tracks; the view then shows "no tracks found".
        /// </summary>
        public bool IsMainItemValid
        {
            get { return isMainItemValid; }
            set { SetAndNotify(ref isMainItemValid, value); }
        }

        /// <summary>
        /// Adds the current main item to the history. Without force, nothing is added when the
        /// last entry already holds the same main item.
        /// </summary>
        public void StoreCurrentHistoryItem(bool force)
        {
            if (mainItemSelection == null)
                return;

            if (!force && ReferenceEquals(history.LastOrDefault()?.MainItem, mainItemSelection))
                return;

            history.Add(new HistoryItem(mainItemSelection));
        }
    }

    public class MainItemSelectionChangedEventArgs : EventArgs
    {
        public MainItemSelectionChangedEventArgs(SearchProposalItem newProposal)
        {
            NewProposal = newProposal;
        }

        public SearchProposalItem NewProposal { get; }
    }

    /// <summary>
    /// What the host's music module asks of a tab that shows the selected main item.
    /// </summary>
    public interface IMusicChildBusinessLogic
    {
        /// <summary>
        /// The tab's overview page.
        /// </summary>
        OverviewBusinessLogic OverviewBusinessLogic { get; }

        MainItemButtonStates MainItemButtonState { get; }

        SearchProposalResults GetCustomSearchProposalResults(string filter, int limit);
        bool IsMainItemValid(SearchProposalItem proposalItem, out string invalidMessage);
        bool IsProposalValid(SearchProposalItem proposal);
        void OnInvalidMainItem();
        void OnSelectionDoneInSearchProposals(SearchProposalItem proposalItem, bool selectionWasMadeInEditBox);
        bool ApplyMainItemSelection();
        HistoryItem CreateHistoryItem(SearchProposalItem mainItemSelection);
        void SearchByItemFromHistory(HistoryItem historyItem);
    }
}
