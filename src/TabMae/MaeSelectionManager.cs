/*
 * Keeps the categories the user picked in the MAE tab and turns them into a file test. A pick
 * replaces the whole selection, fires SelectionChanged and then raises a change notice. Callbacks
 * added through AfterSelectionChanged run on that event. An empty selection lets every file pass.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

using TormeraComponents;

using ManagedInterfaces;

using BelsaTra.Utils;
using MediaManager.ViewModel;

namespace MediaManager.TabMae
{
	public class MaeSelectionManager : SelectionManagerBase
	{
		public MaeSelectionManager(MaeTabVm tabVm)
			: base(tabVm)
		{
			this.SelectCategoriesCommand = new RelayCommand<IEnumerable>(
				items =>
				{
					// Items of other types in the bound list are dropped.
					this.SelectCategoriesByUser(items.OfType<IMediaFilesFilter>());
				});
		}

		public ObservableList<IMediaFilesFilter> SelectedCategories { get; private set; } = new ObservableList<IMediaFilesFilter>();

		internal event EventHandler SelectionChanged;

		#region CategoryListCommands

		public ICommand SelectCategoriesCommand { get; private set; }

		private void SelectCategoriesByUser(IEnumerable<IMediaFilesFilter> categories)
		{
			this.SelectedCategories.SetAll(categories.ToList());
			if (this.SelectionChanged != null)
				this.SelectionChanged(this, EventArgs.Empty);

			this.Notify("SelectedCategories");
		}

		#endregion

		public bool PassCategory(MediaFileVm file)
		{
			// A file passes when any one selected filter passes it.
			return this.SelectedCategories.Count == 0 || this.SelectedCategories.Any(c => c.Pass(file));
		}

		internal void AfterSelectionChanged(Action action)
		{
			this.SelectionChanged += (s, e) =>
			{
				action();
			};
		}
	}
}
