/*
 * Queues file changes instead of uploading them, marks the device's index as outdated, and uploads
 * only when UploadNow is called. UploadNow sends the full index if none has been sent yet, or if
 * the queue mixes action kinds and holds at least 50 batches. Otherwise it folds the queue into
 * net added, changed and deleted sets and sends one delta. A full upload empties the queue first.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using jData.media;
using MediaManager.Model;

namespace MediaManager.Mbs
{
	internal class OnDemandIndexUploader : IndexUploader
	{
		#region Private Types

		private class Item
		{
			public Item(Action action, MediaFile[] files)
			{
				Action = action;
				Files = files;
			}

			#region Public Properties

			public Action Action { get; }
			public MediaFile[] Files { get; }

			#endregion
		}

		#endregion

		/// <summary>
		/// False until the first UploadAll, so until then UploadNow always sends the full index.
		/// </summary>
		private bool wasFullIndexUploaded;
		private readonly ConcurrentQueue<Item> items = new ConcurrentQueue<Item>();
		private DeviceIndexState currentState = DeviceIndexState.UpToDate;

		#region Constructors

		public OnDemandIndexUploader(MoManager moManager, Device device)
			: base(moManager, device)
		{
			// A new uploader reports its device as outdated at once.
			SetOutdated();
		}

		#endregion

		#region Protected Methods

		protected override void OnHandleFiles(MediaFile[] files, Action action)
		{
			items.Enqueue(new Item(action, files));
			SetOutdated();
		}

		#endregion

		#region Public Methods

		public override void UploadAll()
		{
			// Pending batches are dropped because the full index is rebuilt from the device's
			// current files.
			while (items.Count > 0)
				items.TryDequeue(out var _);
			base.UploadAll();
			wasFullIndexUploaded = true;
		}

		public void SetOutdated()
		{
			currentState = DeviceIndexState.Outdated;
			moManager.AnywhereBusinessLogic.SetIndexState(device, currentState);
		}

		public void UploadNow()
		{
			var uploadAll = !wasFullIndexUploaded;
			if (!uploadAll)
			{
				var groups = items.ToArray()
					.GroupBy(i => i.Action)
					.ToList();
				if (groups.Count > 1)
				{
					// Counts queued batches, not files. For example, 30 Add and 20 Remove batches
					// make two groups and 50 items, so a full upload, while 80 Add batches alone
					// stay partial.
					if (groups.SelectMany(g => g).Count() >= 50)
						uploadAll = true;
				}
			}

			if (uploadAll)
				UploadAll();
			else
				UploadPartial();
		}

		#endregion

		#region Private Methods

		private void UploadPartial()
		{
			var addedFiles = new HashSet<MediaFile>();
			var changedFiles = new HashSet<MediaFile>();
			var deletedFiles = new HashSet<MediaFile>();

			while (items.TryDequeue(out Item item))
			{
				foreach (var file in item.Files)
				{
					switch (item.Action)
					{
						case Action.Add:
							// Re-adding a file deleted earlier in the queue can't be expressed as
							// one delta, so it falls back to UploadAll. Batches already dequeued
							// are covered by the full index.
							if (deletedFiles.Contains(file))
							{
								UploadAll();
								return;
							}
							changedFiles.Remove(file);
							addedFiles.Add(file);
							break;
						case Action.Replace:
							if (deletedFiles.Contains(file))
							{
								UploadAll();
								return;
							}
							// A file added and then changed stays only in the added set, since its
							// record is built from current data at upload time.
							if (!addedFiles.Contains(file))
								changedFiles.Add(file);
							break;
						case Action.Remove:
							// A removal cancels an earlier add or change: Add A then Remove A
							// leaves A only in the deleted set.
							addedFiles.Remove(file);
							changedFiles.Remove(file);
							deletedFiles.Add(file);
							break;
					}
				}
			}
			UploadPartialCore(addedFiles.ToArray(), changedFiles.ToArray(), deletedFiles.ToArray());
		}

		#endregion
	}
}
