/*
 * Builds the file-browser view of one device, or of all visible devices when no device is given.
 * It chains a per-device files view under the shared filtered view and builds a root directory
 * tree next to it. The files view lets through only files of this device that lie in the directory
 * chosen in the selection manager, and it is rebuilt whenever that choice changes. IsPlaying
 * messages from displayed media items are copied onto every directory view that holds the playing
 * file.
 */
using System.Collections;
using System.Linq;

using GalaSoft.MvvmLight.Messaging;

using MediaManager.DeviceConfig;
using MediaManager.ItemDisplay;
using MediaManager.SpecializedCollections;
using MediaManager.ViewModel;

namespace MediaManager.TabFileBrowser
{
	public class FbDeviceCollectionWrapper : DeviceCollectionWrapper<FileVm, FileVm>
	{
		private readonly DirectoryView rootView;

		public IList RootDirectories
		{
			get { return this.rootView.ObservableChildren; }
		}

        public FileBrowserSelectionManager SelectionManager { get; } = new FileBrowserSelectionManager();

        private FbDeviceCollectionWrapper(TabBaseVm tabVm, DeviceVm device, InOutCollection<FileVm, FileVm> filesView)	: base(tabVm, device, filesView)
		{
			// A null Device lets files of every device through, but the directory test still
			// applies to each file.
			filesView.InputFilter = f => (this.Device == null || f.Device == this.Device) && this.SelectionManager.PassDirectory(f);

			this.rootView =
				new RootDirectoryView(
					filesView.Parent,
					device != null ? new[] { device } : tabVm.DeviceConfig.VisibleDevices.ToArray())
				{
					Comparer = FileVm.FileNameComparer,
					DebugName = "Root View (" + (device?.Name ?? "Default") + ")"
				};

            // With a specific device the root tree also drops other devices' files; without one it
            // keeps files from all visible devices.
            if (device != null)
			{
				this.rootView.InputFilter = f => this.Device == f.Device;
			}

			// Views created after the tab has initialized are refilled at once, since no later
			// fill would reach them.
			if (tabVm.IsInitialized)
			{
				filesView.ResetAndUpdate();
				this.rootView.ResetAndUpdate();
			}

			this.SelectionManager.AfterSelectionChanged(() => filesView.ResetAndUpdate());

			Messenger.Default.Register<PropertyChangedMessage>(this, this.OnPropertyChanged);
			// Starts with the first root entry that is a files filter, or null when the tree has
			// none.
			this.SelectionManager.SelectRootDirectory(this.RootDirectories.OfType<IFilesFilter>().FirstOrDefault());
		}
        
		private void OnPropertyChanged(PropertyChangedMessage message)
		{
			var fileItem = message.Sender as MediaFileItemDisplayData;
			if (fileItem != null && message.PropertyNames.Contains("IsPlaying"))
			{
				foreach (DirectoryView dv in this.rootView.GetAllDirectoryViews(fileItem.MediaFileVm))
					dv.IsPlaying = fileItem.IsPlaying;
			}
		}

		public static FbDeviceCollectionWrapper New(
			FileBrowserTabVm tabVm,
			DeviceVm device,
			InOutCollection<FileVm> filteredFilesView)
		{
			// The per-device view sits under the given filtered view and is sorted by file name.
			var deviceFilesView =
				new InOutCollection<FileVm>(filteredFilesView, true)
				{
					DebugName = "Files View (" + (device?.Name ?? "Default") + ")",
					Comparer = FileVm.FileNameComparer
				};
			return new FbDeviceCollectionWrapper(tabVm, device, deviceFilesView);
		}
	}
}
