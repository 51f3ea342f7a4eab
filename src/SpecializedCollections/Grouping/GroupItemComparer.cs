/*
 * Orders group items by Type first and then, only among Normal items, by key through keyComparer;
 * same-type non-Normal items, a null argument or a null keyComparer all give 0.
 */
using System.Collections.Generic;

namespace MediaManager.SpecializedCollections.Grouping
{
	internal class GroupItemComparer<T, TKey> : IComparer<GroupItem<T, TKey>>
	{
		private readonly IComparer<TKey> keyComparer;

		public GroupItemComparer(IComparer<TKey> keyComparer)
		{
			this.keyComparer = keyComparer;
		}

		public int Compare(GroupItem<T, TKey> x, GroupItem<T, TKey> y)
		{
			if (x == null || y == null)
			{
				return 0;
			}
			int cmp = x.Type.CompareTo(y.Type);
			if (cmp != 0)
			{
				return cmp;
			}
			return x.Type != GroupItemType.Normal ? 0 : keyComparer?.Compare(x.Key, y.Key) ?? 0;
		}
	}
}
