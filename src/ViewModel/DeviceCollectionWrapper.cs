using System.Collections;

using GalaSoft.MvvmLight.Messaging;

using MediaManager.DeviceConfig;
using MediaManager.SpecializedCollections;

namespace MediaManager.ViewModel
{
	/// <summary>
	/// Holds the collection a tab shows for one device. A null device means the collection spans
	/// all devices.
	/// </summary>
	public class DeviceCollectionWrapper<TIn, TOut> : IDeviceCollectionWrapper
	{
		public DeviceCollectionWrapper(TabBaseVm tabVm, DeviceVm device, InOutCollection<TIn, TOut> collection)
		{
			this.TabVm = tabVm;
			this.Device = device;
			this.Collection = collection;
		}

		public TabBaseVm TabVm { get; }

		public DeviceVm Device { get; }

		public InOutCollection<TIn, TOut> Collection { get; }

		public IList ObservableList
		{
			get { return this.Collection.ObservableList; }
		}

		/// <summary>
		/// The collection stops following its parent and the wrapper receives no more messages.
		/// </summary>
		public void Detach()
		{
			this.Collection.Detach();
			Messenger.Default.Unregister(this);
		}
	}

	/// <summary>
	/// Wrapper of a device's media files list.
	/// </summary>
	public class DeviceCollectionWrapper : DeviceCollectionWrapper<MediaFileVm, MediaFileVm>
	{
		public DeviceCollectionWrapper(TabBaseVm tabVm, DeviceVm device, InOutCollection<MediaFileVm, MediaFileVm> collection)
			: base(tabVm, device, collection)
		{
		}
	}
}
