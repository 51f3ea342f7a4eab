/*
 * Holds one group's values in a sorted collection, tagged with a group kind and a key, and batches
 * change notifications. AddItems, RemoveItems and Clear mark the group dirty and call OnChanged at
 * once. Update later raises Updated and OnUpdated, once per batch of changes, and clears the dirty
 * flag. Equality and hashing use only Type and Key, never the contents.
 */
using System;
using System.Collections.Generic;
using ManagedInterfaces;
using BelsaTra.Utils;

namespace MediaManager.SpecializedCollections.Grouping
{
	public class GroupItem<TValue, TKey> : BindableObject, IGroupItem
	{
		public event EventHandler Updated;
		private readonly SortedCollectionTs<TValue> internalItems = new SortedCollectionTs<TValue>();
		/// <summary>
		/// Set by NotifyChanged and cleared only by Update; IsDirty exposes it.
		/// </summary>
		private bool changed;

		public GroupItem(GroupItemType type, TKey key)
		{
			Type = type;
			Key = key;
		}

		public GroupItemType Type { get; }
		public TKey Key { get; }

		public IEnumerable<TValue> Items => internalItems;

		public bool IsAllItem => Type == GroupItemType.All;
		public bool IsNormalItem => Type == GroupItemType.Normal;
		public bool IsOtherItem => Type == GroupItemType.Other;

		public bool IsDirty => changed;

		public void AddItems(IEnumerable<TValue> items)
		{
			internalItems.Add(items.ToArrayIfNeeded());
			NotifyChanged();
		}

		public void RemoveItems(IEnumerable<TValue> items)
		{
			internalItems.Remove(items.ToArrayIfNeeded());
			NotifyChanged();
		}

		public void Clear()
		{
			internalItems.Clear();
			NotifyChanged();
		}

		/// <summary>
		/// Cancel is passed to the inner collection but does not mark the group dirty, so a later
		/// Update raises nothing for it.
		/// </summary>
		public void Cancel()
		{
			internalItems.Cancel();
		}

		private void NotifyChanged()
		{
			changed = true;
			OnChanged();
		}

		public void Update()
		{
			if (changed)
			{
				// The flag is cleared before Updated is raised, so a handler that adds or removes
				// items marks the group dirty again and the next Update reports that change.
				changed = false;
				Updated?.Invoke(this, EventArgs.Empty);
				OnUpdated();
			}
		}

		protected virtual void OnChanged()
		{
		}

		protected virtual void OnUpdated()
		{
		}

		public override bool Equals(object obj)
		{
			if (ReferenceEquals(this, obj))
			{
				return true;
			}
			var other = obj as GroupItem<TValue, TKey>;
			return other != null && Type == other.Type && Equals(Key, other.Key);
		}

		public override int GetHashCode()
		{
			// Uses the Key hash when Key is non-null and the Type hash otherwise; items that
			// Equals calls equal share Type and Key, so their hashes match.
			return Key?.GetHashCode() ?? Type.GetHashCode();
		}

		public override string ToString()
		{
			return $"{Key} ({internalItems.Count} items)";
		}
	}
}
