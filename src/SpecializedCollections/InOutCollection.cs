/*
 * Keeps a read-only view of a parent output collection, passing the parent's items through an
 * input filter, a converter and an output filter. The parent calls OnParentAdded and
 * OnParentRemoved for incremental changes. OnReset rebuilds the view from the parent's full
 * content, either by replacing everything or by applying a diff. IsReadOnly is lowered only around
 * these updates and is restored in finally blocks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace MediaManager.SpecializedCollections
{
	public class InOutCollection<TIn, TOut> : OutputCollection<TOut>, IInputCollection<TIn>, IInOutCollection
	{
		public InOutCollection(IOutputCollection<TIn> parent, bool addChild = true)
		{
			// Registering as a child is what makes the parent's Add and Remove reach OnParentAdded
			// and OnParentRemoved; with addChild false, only Reset pulls items.
			ChangeParent(parent, addChild);
			IsReadOnly = true;
		}

		public IOutputCollection<TIn> Parent { get; private set; }

		/// <summary>
		/// With no parent this yields an empty sequence, so OnReset empties the view: for example,
		/// with 5 items, deleted holds all 5, deleted.Length equals thisCount, and SetAll gets an
		/// empty array.
		/// </summary>
		protected IEnumerable<TIn> ParentItems => (IEnumerable<TIn>)Parent ?? new TIn[0];

		public Func<TIn, bool> InputFilter { get; set; }

		public Func<TIn, TOut> Converter { get; set; }

		public Func<TOut, bool> OutputFilter { get; set; }

		public virtual void OnParentAdded(TIn[] items)
		{
			if (items.Length == 0)
			{
				return;
			}
			IsReadOnly = false;
			try
			{
				Add(GetOutItems(items));
			}
			finally
			{
				IsReadOnly = true;
			}
		}

		public virtual void OnParentRemoved(TIn[] items)
		{
			if (items.Length == 0)
			{
				return;
			}
			IsReadOnly = false;
			try
			{
				// The output filter reads the items' current state: an item that changed so that it
				// no longer passes must still leave.
				Remove(OnConvertItems(OnFilterInputItems(items)).ToArrayIfNeeded());
			}
			finally
			{
				IsReadOnly = true;
			}
		}

		protected override void OnReset()
		{
			int thisCount = Count;
			var outItems = GetOutItems(ParentItems).ToArrayIfNeeded();
			// This is computed before the early return; Except works as a set difference, so
			// duplicate items count once.
			var deleted = thisCount == 0 ? new TOut[0] : this.Except(outItems).ToArray();
			if (outItems.Length == 0 && thisCount == 0)
			{
				return;
			}
			IsReadOnly = false;
			try
			{
				// Full replacement is used for large or total changes and while the parent is
				// sorting. For example, with 100 items and 60 gone, SetAll runs; with 3 gone and 2
				// new, Remove and Add run, followed by ResetChildren.
				if (deleted.Length > 50 || deleted.Length == thisCount || outItems.Length - thisCount > 50 || ((Parent as OutputCollection<TIn>)?.IsSorting == true))
				{
					SetAll(outItems);
				}
				else
				{
					var added = outItems.Except(this).ToArray();
					Remove(deleted);
					Add(added);
					ResetChildren();
				}
			}
			finally
			{
				IsReadOnly = true;
			}
		}

		public void Detach()
		{
			Parent?.RemoveChild(this);
			Parent = null;
		}

		/// <summary>
		/// The old parent is unregistered first so it stops forwarding its changes here before the
		/// new one is set.
		/// </summary>
		public void ChangeParent(IOutputCollection<TIn> parent, bool addChild = true)
		{
			Parent?.RemoveChild(this);
			Parent = parent;
			if (addChild && parent != null)
			{
				parent.AddChild(this);
			}
		}

		protected TOut[] GetOutItems(IEnumerable<TIn> items)
		{
			return OnFilterOutputItems(OnConvertItems(OnFilterInputItems(items))).ToArrayIfNeeded();
		}

		protected virtual IEnumerable<TIn> OnFilterInputItems(IEnumerable<TIn> items)
		{
			return InputFilter == null ? items : items.Where(InputFilter);
		}

		protected virtual IEnumerable<TOut> OnConvertItems(IEnumerable<TIn> items)
		{
			// Without a Converter, only inputs that already are TOut survive, because OfType also
			// drops nulls; the single-type subclass below passes every item through unchanged.
			return Converter == null ? items.OfType<TOut>() : items.Select(Converter);
		}

		protected virtual IEnumerable<TOut> OnFilterOutputItems(IEnumerable<TOut> items)
		{
			return OutputFilter == null ? items : items.Where(OutputFilter);
		}

		string IInOutCollection.DebugName { get { return DebugName; } set { DebugName = value; } }
	}

	public class InOutCollection<T> : InOutCollection<T, T>
	{
		public InOutCollection(IOutputCollection<T> parent, bool addChild = true) : base(parent, addChild)
		{
		}

		protected override IEnumerable<T> OnConvertItems(IEnumerable<T> items)
		{
			return Converter == null ? items : items.Select(Converter);
		}
	}
}
