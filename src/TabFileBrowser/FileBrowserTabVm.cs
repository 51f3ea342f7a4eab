using System;
using System.Collections.Generic;

using MediaManager.DeviceConfig;
using MediaManager.SpecializedCollections;
using MediaManager.ViewModel;

namespace MediaManager.TabFileBrowser
{
	/// <summary>
	/// View model of the file browser tab: all files of the visible devices, browsed by directory.
	/// Side by side, every device gets its own browser; otherwise the default browser spans all
	/// visible devices.
	/// </summary>
	public class FileBrowserTabVm : TabBaseVm
	{
		private InOutCollection<FileVm> filteredFilesView;

		internal FileBrowserTabVm(DataVm dataVm, DeviceConfigVm deviceConfig) : base(dataVm, deviceConfig)
		{
			this.ViewOptions = new ViewOptionsVm();
		}

		/// <summary>
		/// The browser over all visible devices; null before initialization.
		/// </summary>
		public FbDeviceCollectionWrapper DefaultWrapper { get; private set; }

		public override IEnumerable<FileVm> FilteredFiles
		{
			get
			{
				// filteredFilesView is null before OnInitializing, so an empty list is returned
				// then.
				IEnumerable<FileVm> files = this.filteredFilesView;
				return files ?? new List<FileVm>();
			}
		}

		protected override void OnInitializing()
		{
			base.OnInitializing();

			this.filteredFilesView =
				new InOutCollection<FileVm>(this.deviceFilesView, true)
				{
					DebugName = "InputFilter View",
					Comparer = FileVm.FileNameComparer
				};

			this.DefaultWrapper = FbDeviceCollectionWrapper.New(this, null, this.filteredFilesView);
		}

		protected override void OnInitialized()
		{
			this.Notify(nameof(this.DefaultWrapper));
		}

		protected override IDeviceCollectionWrapper CreateDeviceCollectionWrapper(DeviceVm device)
		{
			return FbDeviceCollectionWrapper.New(this, device, this.filteredFilesView);
		}

		internal override void RegisterUpdatedHandler(EventHandler updatedHandler)
		{
			this.filteredFilesView.Updated += updatedHandler;
		}
	}
}
