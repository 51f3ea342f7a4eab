/*
 * Holds the file browser tab view model for the tab's business logic and adds no behaviour of its
 * own.
 */
using TormeraComponents.MM;
using MediaManager.ViewModel;

namespace MediaManager.TabFileBrowser
{
	internal class FileBrowserTabBusinessLogic : IFileBrowserTabBusinessLogic
	{
		public FileBrowserTabBusinessLogic(FileBrowserTabVm fileBrowserTabVm)
		{
			this.Vm = fileBrowserTabVm;
		}

		public FileBrowserTabVm Vm { get; private set; }
	}
}
