/*
 * Keeps sorted device wrappers in step with the tab's device settings, and after Initialize any
 * change to IsCopyMode or IsDetailsView reruns Update. Update drops stale wrappers and, in copy
 * mode outside details view, adds wrappers for visible devices that lack one, ordered by device
 * index in AllDevices.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ManagedInterfaces;
using MediaManager.Utils;
using MediaManager.ViewModel;
using BelsaTra.Utils;

namespace MediaManager.DeviceConfig
{
	public class DeviceCollectionWrappers : SortedCollectionTs<IDeviceCollectionWrapper>
	{
		readonly TabBaseVm tabVm;
		readonly Func<DeviceVm, IDeviceCollectionWrapper> wrapperFactory;

		public DeviceCollectionWrappers(TabBaseVm tabVm, Func<DeviceVm, IDeviceCollectionWrapper> wrapperFactory)
		{
			this.tabVm = tabVm;
			this.wrapperFactory = wrapperFactory;
			OnSetComparer(Comparer<IDeviceCollectionWrapper>.Create(OnCompareWrappers));
		}

		#region Properties

		/// <summary>
		/// When true, Update returns without changes.
		/// </summary>
		internal bool DontUpdate { get; set; }

		#endregion

		#region Constructor

		internal void Initialize()
		{
			tabVm.DeviceConfig.IfPropertyChanged(Update, "IsCopyMode");
			tabVm.ViewOptions.IfSpecificPropertyChanged(Update, "IsDetailsView");
		}

		#endregion

		internal void Update()
		{
			if(DontUpdate)
				return;
			var deviceConfig = tabVm.DeviceConfig;
			// Listen mode or details view drops every wrapper; otherwise only those whose device
			// is disabled, hidden, offline or gone from AllDevices.
			var detachWrappers = this.Where(w => deviceConfig.IsListenMode || tabVm.ViewOptions.IsDetailsView ||
				(!w.Device.IsEnabled || !w.Device.IsVisible || !w.Device.IsOnline || !deviceConfig.AllDevices.Contains(w.Device))).ToArray();
			detachWrappers.ForEach(w => w.Detach());
			Remove(detachWrappers);
			Boolean update = detachWrappers.Length > 0;
			if(deviceConfig.IsCopyMode && !tabVm.ViewOptions.IsDetailsView)
			{
				// Null factory results are skipped, so that device is retried on the next Update.
				var addWrappers = deviceConfig.VisibleDevices.Except(this.Select(w => w.Device)).ToList().Select(d => wrapperFactory(d)).NotNull().ToArray();
				Add(addWrappers);
				update |= addWrappers.Length > 0;
			}
			// The observable list is refreshed on the UI thread only after an add or removal.
			if(update)
				UIDispatcher.BeginInvokeIfNecessary_NoLog(UpdateObservableList);
		}

		private Int32 OnCompareWrappers(IDeviceCollectionWrapper x, IDeviceCollectionWrapper y)
		{
			return ComparerHelper.CompareDefaultFirst(x, y, w => tabVm.DeviceConfig.AllDevices.IndexOf(w.Device));
		}
	}
}
