/*
 * View options for the file browser that keep the details-or-simple choice in the shared config
 * and offer one command to switch to each mode.
 */
using System.Windows.Input;

using GalaSoft.MvvmLight.Command;

using MediaManager.ViewModel;

namespace MediaManager.TabFileBrowser
{
	public class ViewOptionsVm : ViewOptionsBaseVm
	{
		public ViewOptionsVm()
		{
			this.SetDetailsViewCommand = new RelayCommand(() => this.IsDetailsView = true);
			this.SetSimpleViewCommand = new RelayCommand(() => this.IsDetailsView = false);
		}

		public override bool IsDetailsView
		{
			get { return config.IsFbDetailsView; }
			set
			{
				// Only a real change writes the config and raises the notification.
				if (this.IsDetailsView != value)
				{
					config.IsFbDetailsView = value;
					this.Notify("IsDetailsView");
				}
			}
		}

		public ICommand SetDetailsViewCommand { get; private set; }

		public ICommand SetSimpleViewCommand { get; private set; }
	}
}
