/*
 * Keeps a live, grouped view of a parent collection: each input item is assigned to a group by the
 * key selector, null keys go to a shared Other group, and every item also goes into an All group.
 * Parent adds and removes are routed into the matching groups, emptied groups leave the view, and
 * a reset compares the filtered parent items with the All group to apply only the difference.
 * Groups are cached per key, so one key keeps mapping to the same group object.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MediaManager.SpecializedCollections.Grouping
{
  public class GroupedCollection<TValue, TKey> : InOutCollection<TValue, GroupItem<TValue, TKey>>
  {
    readonly Func<TValue, TKey> keySelector;
    readonly GroupItem<TValue, TKey> allItemsGroup;
    readonly GroupItem<TValue, TKey> otherItemsGroup;
    readonly Dictionary<TKey, GroupItem<TValue, TKey>> createdGroups = new Dictionary<TKey, GroupItem<TValue, TKey>>();

        public GroupedCollection(IOutputCollection<TValue> parent, Func<TValue, TKey> keySelector) : base(parent, true)
    {
      this.keySelector = keySelector;

      Converter = GetGroup;

      // The default comparer reports every pair of keys as equal; assign KeyComparer to order
      // groups by key.
      KeyComparer = Comparer<TKey>.Create((x, y) => 0);
        
      AllowDuplicates = false;

      allItemsGroup = CreateGroup(GroupItemType.All, default(TKey));
      otherItemsGroup = CreateGroup(GroupItemType.Other, default(TKey));
    }
        
    public IComparer<TKey> KeyComparer
    {
      set { Comparer = new GroupItemComparer<TValue, TKey>(value); }
    }

    public bool ResortAlways { get; set; }
    public bool TryToNotSort { get; internal set; }

        public override void OnParentAdded(TValue[] items)
    {
      if (items.Length == 0) return;

      items = OnFilterInputItems(items).ToArrayIfNeeded();

      allItemsGroup?.AddItems(items);

      var groups = items
          .GroupBy(GetGroup)
          .ToList();

      groups.ForEach(g => g.Key.AddItems(g));

      var groupKeys = groups.Select(g => g.Key)
          .ToArray();

      // When the view is empty and TryToNotSort is set, the groups are added without sorting.
      if (TryToNotSort && Count == 0)
        AddNoSorting(groupKeys);
      else
        Add(groupKeys);
      
      if (ResortAlways)
        Sort();
        
      UpdateAllItemsGroup();
    }

        public override void OnParentRemoved(TValue[] items)
    {
      if (items.Length == 0) return;

      // The items are not filtered again: one that changed so that it no longer passes the input
      // filter must still leave its groups.
      allItemsGroup?.RemoveItems(items);

      var groups = items
          .GroupBy(GetGroup)
          .ToList();

      groups.ForEach(g => g.Key.RemoveItems(g));

      // Only groups left with no items are removed from the view; they stay cached for later items
      // with the same key.
      Remove(groups.Select(g => g.Key)
          .Where(g => !g.Items.Any())
          .ToArray());

      if (ResortAlways)
        Sort();

      UpdateAllItemsGroup();
    }

        public override void Clear()
    {
      allItemsGroup?.Clear();
      this.ForEach(g => g.Clear());

      base.Clear();
    }

    protected override void OnReset()
    {
      var currentItems = OnFilterInputItems(ParentItems).ToArray();
      var allItems = allItemsGroup.Items.ToArray();

      var onlyInCurrentItems = currentItems.Except(allItems).ToArray();
      var onlyInAllItems = allItems.Except(currentItems).ToArray();

      // Nothing new to reset
      if (onlyInAllItems.Length == 0 && onlyInCurrentItems.Length == 0) return;

      // With more than 100 items to drop, the view is rebuilt from scratch instead of applying the
      // removals.
      if (onlyInAllItems.Length > 100)
      {
        Clear();
        OnParentAdded(currentItems);
        return;
      }

      OnParentRemoved(onlyInAllItems);
      OnParentAdded(onlyInCurrentItems);

      ResetChildren();
    }

    public override void Cancel()
    {
      base.Cancel();

      allItemsGroup?.Cancel();
      otherItemsGroup?.Cancel();
      createdGroups.Values.ToList().ForEach(g => g.Cancel());
    }
    
    private GroupItem<TValue, TKey> GetGroup(TValue item)
    {
      return GetGroup(keySelector(item));
    }

    private GroupItem<TValue, TKey> GetGroup(TKey key)
    {
      // Checked for every item looked up, so a grouping pass can stop midway once cancellation is
      // requested.
      ThrowIfCancellationRequested();

      if (key == null)
        return otherItemsGroup;

      if (!createdGroups.TryGetValue(key, out GroupItem<TValue, TKey> g))
      {
        g = CreateGroup(GroupItemType.Normal, key);
        createdGroups[key] = g;
      }

      return g;
    }

    protected virtual GroupItem<TValue, TKey> CreateGroup(GroupItemType type, TKey key)
    {
      return new GroupItem<TValue, TKey>(type, key);
    }

    protected override void OnUpdated()
    {
      this.ForEach(g => g.Update());
    }

    protected virtual void UpdateAllItemsGroup()
    {
      if (this.allItemsGroup == null) return;

      var contains = this.Contains(this.allItemsGroup);
      var count = this.Count;

      // The All group is dropped when it sits beside a single group (count 2), and added when
      // missing unless exactly one group is shown; e.g. with no All group, a count of 0 or 2 adds
      // it.
      if (contains && count == 2)
      {
        this.Remove(this.allItemsGroup);
        return;
      }

      if (!contains && count != 1)
      {
        this.Add(this.allItemsGroup);
        return;
      }
    }
  }
}
