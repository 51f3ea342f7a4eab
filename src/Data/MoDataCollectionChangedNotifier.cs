using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using MediaManager.Model;

namespace MediaManager.Data
{
	/// <summary>
	/// Collects the entities added, removed and updated in the data and reports them in batches:
	/// inside a Start() block the changes are only collected; when the outermost block ends one
	/// CollectionChanged is raised for the added (Add), one for the removed (Remove) and one for
	/// the updated entities (Replace, with the same items as new and old items). Outside a block
	/// each change is reported at once.
	/// </summary>
	internal class MoDataCollectionChangedNotifier
	{
		private readonly object syncRoot = new object();
		private readonly HashSet<EntityBase> added = new HashSet<EntityBase>();
		private readonly HashSet<EntityBase> removed = new HashSet<EntityBase>();
		private readonly HashSet<EntityBase> updated = new HashSet<EntityBase>();
		private int depth;

		public event NotifyCollectionChangedEventHandler CollectionChanged;

		/// <summary>
		/// True when no change is waiting to be reported.
		/// </summary>
		public bool IsEmpty
		{
			get
			{
				lock (syncRoot)
				{
					return added.Count == 0 && removed.Count == 0 && updated.Count == 0;
				}
			}
		}

		/// <summary>
		/// Starts a block; disposing the result ends it. Blocks may be nested.
		/// </summary>
		public IDisposable Start()
		{
			lock (syncRoot)
			{
				depth++;
			}

			return new Block(this);
		}

		/// <summary>
		/// An entity removed earlier in the same block counts as updated.
		/// </summary>
		public void Add(EntityBase entity)
		{
			Change(() =>
			{
				if (removed.Remove(entity))
				{
					updated.Add(entity);
				}
				else
				{
					added.Add(entity);
				}
			});
		}

		/// <summary>
		/// An entity added earlier in the same block is not reported at all.
		/// </summary>
		public void Remove(EntityBase entity)
		{
			Change(() =>
			{
				if (!added.Remove(entity))
				{
					updated.Remove(entity);
					removed.Add(entity);
				}
			});
		}

		/// <summary>
		/// An entity added or removed in the same block is reported only as such.
		/// </summary>
		public void Update(EntityBase entity)
		{
			Change(() =>
			{
				if (!added.Contains(entity) && !removed.Contains(entity))
				{
					updated.Add(entity);
				}
			});
		}

		private void Change(Action change)
		{
			bool report;
			lock (syncRoot)
			{
				change();
				report = depth == 0;
			}

			if (report)
			{
				Report();
			}
		}

		private void End()
		{
			bool report;
			lock (syncRoot)
			{
				depth--;
				report = depth == 0;
			}

			if (report)
			{
				Report();
			}
		}

		private void Report()
		{
			EntityBase[] addedItems, removedItems, updatedItems;
			lock (syncRoot)
			{
				addedItems = added.ToArray();
				removedItems = removed.ToArray();
				updatedItems = updated.ToArray();
				added.Clear();
				removed.Clear();
				updated.Clear();
			}

			if (addedItems.Length > 0)
			{
				CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, addedItems.ToList()));
			}

			if (removedItems.Length > 0)
			{
				CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, removedItems.ToList()));
			}

			if (updatedItems.Length > 0)
			{
				CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, updatedItems.ToList(), updatedItems.ToList()));
			}
		}

		private class Block : IDisposable
		{
			private MoDataCollectionChangedNotifier notifier;

			public Block(MoDataCollectionChangedNotifier notifier)
			{
				this.notifier = notifier;
			}

			public void Dispose()
			{
				// A second Dispose does not end the block twice.
				notifier?.End();
				notifier = null;
			}
		}
	}
}
