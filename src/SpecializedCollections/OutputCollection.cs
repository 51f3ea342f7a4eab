/*
 * A sorted collection that passes its changes on to registered child collections. Add, Remove and
 * Clear update its own items and then forward to each visible child. Reset runs OnReset, which by
 * default resets the children, and Sort resets the children after sorting. A hidden collection
 * ignores Add, Remove, Clear, Reset and UpdateObservableList, and becoming visible schedules a
 * debounced ResetAndUpdate.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using BelsaTra.Utils;

namespace MediaManager.SpecializedCollections
{
	[DebuggerDisplay("{DebugName}, Count = {Count}, Children = {childrenCount}")]
	public class OutputCollection<T> : SortedCollectionTs<T>, IOutputCollection<T>, IInOutCollection
	{
		/// <summary>
		/// Mirrors the size of children through Interlocked updates and is used only by ToString
		/// and the debugger display; it drops only when a removal succeeds.
		/// </summary>
		private int childrenCount;
		protected readonly SortedCollectionTs<IInputCollection<T>> children = new SortedCollectionTs<IInputCollection<T>>();

		public OutputCollection()
		{
			DebugLog = true;
		}

		public ObservableList<IInputCollection<T>> ObservableChildren => children.ObservableList;

		private bool isVisible = true;
		public bool IsVisible
		{
			get => isVisible;
			set
			{
				if (isVisible == value)
				{
					return;
				}
				isVisible = value;
				if (value)
				{
					OnSetVisible();
				}
				else
				{
					// A hidden collection keeps the items it held when it was hidden (Clear ignores a
					// hidden collection), so the items of a view that is not shown can still be read.
					// From then on it ignores Add, Remove, Clear and Reset; becoming visible again
					// rebuilds it from the parent.
					Clear();
				}
			}
		}

		protected virtual void OnSetVisible()
		{
			this.ResetAndUpdate();
		}

		void IOutputCollection<T>.AddChild(IInputCollection<T> childCollection)
		{
			children.Add(childCollection);
			Interlocked.Increment(ref childrenCount);
		}

		void IOutputCollection<T>.RemoveChild(IInputCollection<T> childCollection)
		{
			if (children.Remove(childCollection))
			{
				Interlocked.Decrement(ref childrenCount);
			}
		}

		public override void Add(params T[] items)
		{
			if (items.Length == 0 || !isVisible)
			{
				return;
			}
			AddNoChildren(items);
			// Children receive the same array that was passed in, not a filtered copy.
			ParallelizeChildren(c => c.OnParentAdded(items));
		}

		protected void AddNoChildren(params T[] items)
		{
			base.Add(items);
		}

		public override bool Remove(params T[] items)
		{
			if (items.Length == 0 || !isVisible)
			{
				return false;
			}
			// Children are told only when the base reports a removal, so removing items that are
			// not present forwards nothing.
			if (base.Remove(items))
			{
				ParallelizeChildren(c => c.OnParentRemoved(items));
				return true;
			}
			return false;
		}

		public override void Clear()
		{
			if (!isVisible)
			{
				return;
			}
			base.Clear();
			ParallelizeChildren(c => c.Clear());
		}

		/// <summary>
		/// Cancel is not gated by visibility and always reaches the visible children.
		/// </summary>
		public override void Cancel()
		{
			base.Cancel();
			ParallelizeChildren(c => c.Cancel());
		}

		public void Reset()
		{
			if (!isVisible)
			{
				return;
			}
			// OnReset runs inside the base collection's upgradeable lock, so InOutCollection's
			// diff of Remove and Add happens under that lock.
			ExecuteWithUpgradeableLock(OnReset);
		}

		protected virtual void OnReset()
		{
			ResetChildren();
		}

		protected void ResetChildren()
		{
			ParallelizeChildren(c => c.Reset());
		}

		internal bool IsSorting { get; private set; }

		public override void Sort()
		{
			// Children read IsSorting in InOutCollection.OnReset, so the ResetChildren triggered
			// by sorting makes them replace their items with SetAll instead of diffing.
			IsSorting = true;
			try
			{
				base.Sort();
				ResetChildren();
			}
			finally
			{
				IsSorting = false;
			}
		}

		private void ParallelizeChildren(Action<IInputCollection<T>> action)
		{
			// Hidden children are skipped and rebuild themselves when they become visible; in both
			// branches the children are processed one after another on the calling thread.
			var visibleChildren = children.Where(c => c.IsVisible).ToList();
			switch (visibleChildren.Count)
			{
				case 0:
					break;
				case 1:
					action(visibleChildren[0]);
					break;
				default:
					visibleChildren.ForEach(action);
					break;
			}
		}

		public override void UpdateObservableList()
		{
			if (!isVisible)
			{
				return;
			}
			base.UpdateObservableList();
			// The list of children is refreshed first, then each child refreshes its own list.
			children.UpdateObservableList();
			children.ForEach(c => c.UpdateObservableList());
		}

		public override string ToString()
		{
			// For example, DebugName "My View" with 2 children gives "My_View (2 children)".
			return DebugName?.Replace(" ", "_") + (childrenCount > 0 ? $" ({childrenCount} children)" : "");
		}

		string IInOutCollection.DebugName { get { return DebugName; } set { DebugName = value; } }
	}
}
