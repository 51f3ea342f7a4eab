using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using ManagedInterfaces;
using MediaManager.ViewModel;

namespace MediaManager.DeviceConfig
{
	/// <summary>
	/// The configured devices as the tabs show them, and how the tabs show them: in listen mode
	/// the files of all devices form one list, in copy mode each visible device gets its own list
	/// so files can be copied between them.
	/// </summary>
	public class DeviceConfigVm : BindableObject
	{
		bool isCopyMode;

		/// <summary>
		/// Every configured device, in the order the device manager added them.
		/// </summary>
		public ObservableCollection<DeviceVm> AllDevices { get; } = new ObservableCollection<DeviceVm>();

		/// <summary>
		/// Devices that are enabled, not hidden by the user and online.
		/// </summary>
		public IEnumerable<DeviceVm> VisibleDevices => AllDevices.ToList().Where(d => d.IsEnabled && d.IsVisible && d.IsOnline);

		public bool IsCopyMode
		{
			get => isCopyMode;
			set => SetAndNotify(ref isCopyMode, value, nameof(IsCopyMode), nameof(IsListenMode));
		}

		public bool IsListenMode
		{
			get => !isCopyMode;
			set => IsCopyMode = !value;
		}

		/// <summary>
		/// True when the file's device is shown: enabled and not hidden. Files without a device
		/// always pass.
		/// </summary>
		public bool Pass(FileVm file)
		{
			var device = file?.Device;
			return device == null || (device.IsEnabled && device.IsVisible);
		}
	}
}
