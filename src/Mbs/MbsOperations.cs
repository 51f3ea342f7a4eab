/*
 * Keeps one index uploader per device and forwards changes in the data collection to them, and
 * sets up the search-results device. The constructor subscribes to
 * moManager.Data.CollectionChanged. Each Add, Replace or Remove event is offered to every enabled
 * uploader, filtered to the media files of that uploader's device. Uploaders are created lazily by
 * device type and cached. Initialize registers the search-results device, and Load attaches or
 * creates its collection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using TormeraComponents.TormeraSessions;
using log4net;
using MediaManager.API;
using MediaManager.Model;
using MediaManager.Utils;
using BelsaTra.Utils;

namespace MediaManager.Mbs
{
	internal class MbsOperations
	{
		private readonly MoManager moManager;
		private readonly Dictionary<Device, IndexUploader> indexUploaders = new Dictionary<Device, IndexUploader>();

		public SearchResultsDevice SearchResultsDevice { get; } = new SearchResultsDevice();
		public bool IsIndexUploaderEnabled { get; set; } = true;

		#region Constructors

		public MbsOperations(MoManager moManager)
		{
			this.moManager = moManager;
			moManager.Data.CollectionChanged += Data_CollectionChanged;
		}

		private void Data_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			// A disabled flag or an anonymous account stops forwarding before any uploader is
			// visited.
			if (!IsIndexUploaderEnabled || TormeraSession.Instance.CurrentAccount.IsAnonymous)
				return;
			foreach (var pair in indexUploaders.Where(p => p.Value.IsEnabled))
			{
				IList collection;
				IndexUploader.Action action;
				switch (e.Action)
				{
					case NotifyCollectionChangedAction.Add:
						collection = e.NewItems;
						action = IndexUploader.Action.Add;
						break;
					case NotifyCollectionChangedAction.Replace:
						collection = e.NewItems;
						action = IndexUploader.Action.Replace;
						break;
					case NotifyCollectionChangedAction.Remove:
						collection = e.OldItems;
						action = IndexUploader.Action.Remove;
						break;
					// Move and Reset events are skipped for every uploader.
					default:
						continue;
				}
				// Only files whose Device is this uploader's key are passed, so one event may give
				// some uploaders an empty array, which HandleFiles ignores.
				pair.Value.HandleFiles(
					collection.OfType<MediaFile>()
						.Where(f => f.Device == pair.Key)
						.ToArray(),
					action);
			}
		}

		#endregion

		#region Public Methods

		public IndexUploader GetOrCreateIndexUploader(Device device)
		{
			// Cached per Device, so repeated calls return the same uploader along with any queue
			// it holds.
			if (!indexUploaders.TryGetValue(device, out var indexUploader))
				indexUploader = indexUploaders[device] = CreateIndexUploader(device);
			return indexUploader;
		}

		private IndexUploader CreateIndexUploader(Device device)
		{
			// Fixed drives queue changes until UploadNow, and MTP devices, including
			// SearchResultsDevice, upload on each change. Every other type gets a
			// NullIndexUploader, which drops handled batches.
			switch (device.Type)
			{
				case DeviceTypes.Fix:
					return new OnDemandIndexUploader(moManager, device);
				case DeviceTypes.Mtp:
					return new IndexUploader(moManager, device);
				default:
					return new NullIndexUploader();
			}
		}

		public void Initialize()
		{
			moManager.DeviceManager.AddDevice(SearchResultsDevice, true);
		}

		public void Load()
		{
			SearchResultsDevice searchSource = SearchResultsDevice;
			Collection collection = moManager.Data.GetCollection(searchSource);
			// Reuses a collection already stored for this device and points it at the current
			// instance.
			if (collection != null)
			{
				collection.Device = searchSource;
			}
			else
			{
				collection = new Collection { Device = searchSource };
				moManager.Data.Add(collection);
			}
			searchSource.Collection = collection;
		}

		public void OnTormeraSessionChanged(bool accountChanged)
		{ }

		#endregion
	}
}
