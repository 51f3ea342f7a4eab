/*
 * Combines the rich view, display data and file provider interfaces, redeclaring IsEnd and adding
 * a settable previous group count.
 */
using TormeraItems;
using MediaManager.ItemDisplay;

namespace MediaManager.ViewModel
{
    public interface ICustomRichViewItem : IRichViewItem, ICustomItemDisplayDataProvider, IItemDisplayDataProvider, IFilesProvider
    {
        new bool IsEnd { get; }
        int PreviousGroupCount { get; set; }
    }
}
