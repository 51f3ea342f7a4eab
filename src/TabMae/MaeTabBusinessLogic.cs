/*
 * Navigates the movie-categories tab to a category or file. It switches to that tab, resets any
 * non-default filter, finds the left-pane item that stands for the category, and asks the
 * selection manager to select it. BrowseToFile queues the file selection first and then takes the
 * category path.
 */
using System.Linq;
using TormeraComponents.MM;
using TormeraGUI;
using MediaManager.ViewModel;
using MediaManager;

namespace MediaManager.TabMae
{
    class MaeTabBusinessLogic : IMaeTabBusinessLogic
    {
        public MaeTabBusinessLogic(MaeTabVm maeTabVm)
        {
            Vm = maeTabVm;
        }

        public MaeTabVm Vm { get; }

        public void BrowseToCategory(CategoryVm category)
        {
            ActivateTab();

            if (!Vm.Filter.IsDefault)
                Vm.Filter.ResetToDefault();

            var items = Vm.AllLeftItems.ToList();

            // The lookup order matters. A grouped collection for the category wins over a group
            // keyed by it, which wins over the bare category item. The first match found is used.
            var targetItem =
                (IMediaFilesFilter)items.OfType<GroupedCategoriesCollection>().FirstOrDefault(g => g.Category == category)
                ?? (IMediaFilesFilter)items.OfType<CategoryGroup>().FirstOrDefault(g => g.Key == category)
                ?? items.OfType<CategoryVm>().FirstOrDefault(c => c == category);

            if (targetItem == null)
                return;

            Vm.SelectionManager.SelectCategoriesCommand.Execute(new[] { targetItem });
        }

        public void BrowseToFile(MediaFileVm file)
        {
            if (file?.Category == null)
                return;

            Vm.SelectionManager.SelectFilesAfterUpdate(new[] { file });

            BrowseToCategory(file.Category);
        }

        void ActivateTab()
        {
            GUITabSelector.Instance.selectTab(ManagedInterfaces.TormeraTabViews.tvMovieCategories);
        }
    }
}
