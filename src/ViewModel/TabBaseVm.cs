using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

using ManagedInterfaces;

using MediaManager.DeviceConfig;
using MediaManager.SpecializedCollections;

namespace MediaManager.ViewModel
{
	/// <summary>
	/// Base of the tab view models. A tab is built in two steps: the constructor sets up its
	/// filter, sort and view options; Initialize builds the collection chain over the data once
	/// the module is initialized, then creates the per-device wrappers and fills the views.
	/// </summary>
	public abstract class TabBaseVm : BindableObject
	{
		private readonly object syncRoot = new object();
		/// <summary>
		/// Null once initialization has ended.
		/// </summary>
		private List<Action> afterInitialization = new List<Action>();
		private bool isInitialized;
		private int newFilesCount;

		/// <summary>
		/// All files of the visible devices. Created by the base OnInitializing; a tab that does
		/// not call it works without device files and gets no device wrappers.
		/// </summary>
		protected InOutCollection<FileVm> deviceFilesView;

		protected TabBaseVm(DataVm dataVm, DeviceConfigVm deviceConfig)
		{
			this.DataVm = dataVm;
			this.DeviceConfig = deviceConfig;
			this.Commands = new CommandsCenterBase();
			this.Sort = new SortBaseVm();
			this.DeviceCollectionWrappers = new DeviceCollectionWrappers(this, this.CreateDeviceCollectionWrapper);
		}

		#region Properties

		public DataVm DataVm { get; }

		public DeviceConfigVm DeviceConfig { get; }

		public CommandsCenterBase Commands { get; protected set; }

		public FilterBaseVm Filter { get; protected set; }

		public SortBaseVm Sort { get; protected set; }

		public ViewOptionsBaseVm ViewOptions { get; protected set; }

		/// <summary>
		/// One wrapper per visible device while the tab shows its devices side by side.
		/// </summary>
		public DeviceCollectionWrappers DeviceCollectionWrappers { get; }

		/// <summary>
		/// Set as soon as initialization starts, so the tab's OnInitializing already sees it; it is
		/// notified when initialization has ended.
		/// </summary>
		public bool IsInitialized
		{
			get { return this.isInitialized; }
		}

		/// <summary>
		/// Files added to the tab since the user last looked at it.
		/// </summary>
		public int NewFilesCount
		{
			get { return this.newFilesCount; }
			set { this.SetAndNotify(ref this.newFilesCount, value, nameof(this.NewFilesCount)); }
		}

		/// <summary>
		/// The files that pass the tab's filter.
		/// </summary>
		public abstract IEnumerable<FileVm> FilteredFiles { get; }

		#endregion

		#region Initialization

		/// <summary>
		/// Runs once; later calls do nothing.
		/// </summary>
		internal void Initialize()
		{
			lock (this.syncRoot)
			{
				if (this.isInitialized)
					return;

				this.isInitialized = true;
			}

			this.OnInitializing();

			// The wrappers read the views the tab built in OnInitializing, so they come after it.
			if (this.deviceFilesView != null)
			{
				this.WatchDevices();
				this.DeviceCollectionWrappers.Initialize();
				this.DeviceCollectionWrappers.Update();
				this.deviceFilesView.ResetAndUpdate();
			}

			this.OnInitialized();
			this.Notify(nameof(this.IsInitialized));

			List<Action> actions;
			lock (this.syncRoot)
			{
				actions = this.afterInitialization;
				this.afterInitialization = null;
			}

			actions.ForEach(a => a());
		}

		/// <summary>
		/// Runs the action at once if the tab's initialization has ended, otherwise right after
		/// it.
		/// </summary>
		public void RunAfterInitialization(Action action)
		{
			lock (this.syncRoot)
			{
				if (this.afterInitialization != null)
				{
					this.afterInitialization.Add(action);
					return;
				}
			}

			action();
		}

		/// <summary>
		/// Creates the files view of the visible devices on top of all files.
		/// </summary>
		protected virtual void OnInitializing()
		{
			this.deviceFilesView =
				new InOutCollection<FileVm>(this.DataVm.AllFiles, true)
				{
					DebugName = "Device Files View (" + this.GetType().Name + ")",
					InputFilter = f => this.DeviceConfig.Pass(f)
				};
		}

		protected virtual void OnInitialized()
		{
		}

		#endregion

		/// <summary>
		/// Null means the device gets no wrapper in this tab.
		/// </summary>
		protected virtual IDeviceCollectionWrapper CreateDeviceCollectionWrapper(DeviceVm device)
		{
			return null;
		}

		/// <summary>
		/// Adds a handler to the Updated event of the list the tab shows. Only valid once the tab
		/// is initialized.
		/// </summary>
		internal abstract void RegisterUpdatedHandler(EventHandler updatedHandler);

		#region Devices

		/// <summary>
		/// Follows the device configuration, the list of devices and whether each device is
		/// enabled, visible and online.
		/// </summary>
		private void WatchDevices()
		{
			this.DeviceConfig.PropertyChanged += (s, e) => this.OnDevicesChanged();
			this.DeviceConfig.AllDevices.CollectionChanged += this.OnAllDevicesChanged;
			foreach (var device in this.DeviceConfig.AllDevices.ToList())
				device.PropertyChanged += this.OnDevicePropertyChanged;
		}

		private void OnAllDevicesChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			// After a reset the old devices are unknown, so every device is subscribed anew;
			// removing a handler that was not added does nothing.
			var oldDevices = e.Action == NotifyCollectionChangedAction.Reset ? this.DeviceConfig.AllDevices.ToList() : e.OldItems?.OfType<DeviceVm>();
			var newDevices = e.Action == NotifyCollectionChangedAction.Reset ? this.DeviceConfig.AllDevices.ToList() : e.NewItems?.OfType<DeviceVm>();

			foreach (var device in oldDevices ?? Enumerable.Empty<DeviceVm>())
				device.PropertyChanged -= this.OnDevicePropertyChanged;
			foreach (var device in newDevices ?? Enumerable.Empty<DeviceVm>())
				device.PropertyChanged += this.OnDevicePropertyChanged;

			this.OnDevicesChanged();
		}

		private void OnDevicePropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			switch (e.PropertyName)
			{
				case null:
				case "":
				case nameof(DeviceVm.IsEnabled):
				case nameof(DeviceVm.IsVisible):
				case nameof(DeviceVm.IsOnline):
					this.OnDevicesChanged();
					break;
			}
		}

		/// <summary>
		/// Which devices are shown may have changed: the device files are filtered again and the
		/// wrappers follow.
		/// </summary>
		private void OnDevicesChanged()
		{
			this.deviceFilesView.ResetAndUpdate();
			this.DeviceCollectionWrappers.Update();
		}

		#endregion
	}
}
