// Stand-in for the maker's sorted list: keeps its items in the order of its comparer (insertion order without one).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace BelsaTra.Utils
{
    /// <summary>
    /// A list that keeps itself sorted by its comparer.
    /// </summary>
    public interface ISortedList<T> : IReadOnlyList<T>
    {
        IComparer<T> Comparer { get; set; }

        void Sort();
    }

    /// <summary>
    /// A list kept sorted by its comparer; items that compare equal keep the order they were added
    /// in. Without a comparer items stay in insertion order. Not thread-safe.
    /// </summary>
    public class SortedList<T> : ISortedList<T>
    {
        /// <summary>
        /// Batches larger than this are appended and sorted once instead of inserted one by one.
        /// </summary>
        private const int SortBatchThreshold = 16;

        private List<T> items = new List<T>();
        private IComparer<T> comparer;

        /// <summary>
        /// Setting a comparer sorts the items by it.
        /// </summary>
        public IComparer<T> Comparer
        {
            get => comparer;
            set
            {
                comparer = value;
                Sort();
            }
        }

        /// <summary>
        /// Off unless set: adding an item that is already in the list does nothing, so an item
        /// that reaches a view twice (by a reset and by the add itself) is held once.
        /// </summary>
        public bool AllowDuplicates { get; set; }

        public int Count => items.Count;

        public T this[int index] => items[index];

        public void Add(T item)
        {
            if (!AllowDuplicates && Contains(item))
            {
                return;
            }
            items.Insert(GetUpperBound(item), item);
        }

        public void AddRange(IEnumerable<T> newItems)
        {
            var list = newItems as IList<T> ?? newItems.ToList();
            if (comparer == null || list.Count <= SortBatchThreshold)
            {
                if (comparer == null)
                {
                    AddUnsorted(list);
                    return;
                }
                foreach (var item in list)
                {
                    Add(item);
                }
                return;
            }
            AddUnsorted(list);
            Sort();
        }

        /// <summary>
        /// Appends the items at the end without sorting them in.
        /// </summary>
        internal void AddUnsorted(IEnumerable<T> newItems)
        {
            if (AllowDuplicates)
            {
                items.AddRange(newItems);
                return;
            }
            var present = new HashSet<T>(items);
            items.AddRange(newItems.Where(present.Add));
        }

        /// <summary>
        /// Puts the items at the given position, whatever the comparer says.
        /// </summary>
        internal void InsertAt(int index, IEnumerable<T> newItems)
        {
            items.InsertRange(index, AllowDuplicates ? newItems : newItems.Where(i => !items.Contains(i)).ToList());
        }

        /// <summary>
        /// Removes the item and returns the index it had, or -1 when it was not in the list.
        /// </summary>
        public int Remove(T item)
        {
            int index = IndexOf(item);
            if (index < 0)
            {
                return -1;
            }
            items.RemoveAt(index);
            return index;
        }

        public void RemoveRange(IEnumerable<T> oldItems)
        {
            foreach (var item in oldItems.ToList())
            {
                Remove(item);
            }
        }

        internal void RemoveAt(int index)
        {
            items.RemoveAt(index);
        }

        public int RemoveAll(Predicate<T> match)
        {
            return items.RemoveAll(match);
        }

        /// <summary>
        /// Replaces all items by the given ones, sorted.
        /// </summary>
        public void SetAll(IEnumerable<T> newItems)
        {
            var list = newItems.ToList();
            items.Clear();
            AddRange(list);
        }

        public void Clear()
        {
            items.Clear();
        }

        public bool Contains(T item)
        {
            return IndexOf(item) >= 0;
        }

        /// <summary>
        /// Returns the index of the item, or, when it is not in the list, the bitwise complement of
        /// the index where it would be added.
        /// </summary>
        public int IndexOf(T item)
        {
            if (comparer == null)
            {
                int found = items.IndexOf(item);
                return found >= 0 ? found : ~items.Count;
            }
            for (int i = GetLowerBound(item); i < items.Count && comparer.Compare(items[i], item) == 0; i++)
            {
                if (EqualityComparer<T>.Default.Equals(items[i], item))
                {
                    return i;
                }
            }
            // An item whose sort key changed after it was added is found by searching the list.
            int index = items.IndexOf(item);
            return index >= 0 ? index : ~GetUpperBound(item);
        }

        internal int FindIndex(Predicate<T> match)
        {
            return items.FindIndex(match);
        }

        /// <summary>
        /// Sorts the items by the comparer; items that compare equal keep their order.
        /// </summary>
        public void Sort()
        {
            if (comparer != null && items.Count > 1)
            {
                items = items.OrderBy(i => i, comparer).ToList();
            }
        }

        public IEnumerator<T> GetEnumerator()
        {
            return items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// First index whose item does not compare below the given one.
        /// </summary>
        private int GetLowerBound(T item)
        {
            int low = 0, high = items.Count;
            while (low < high)
            {
                int middle = low + (high - low) / 2;
                if (comparer.Compare(items[middle], item) < 0)
                {
                    low = middle + 1;
                }
                else
                {
                    high = middle;
                }
            }
            return low;
        }

        /// <summary>
        /// First index whose item compares above the given one: the place for a new item behind
        /// the ones equal to it.
        /// </summary>
        private int GetUpperBound(T item)
        {
            if (comparer == null)
            {
                return items.Count;
            }
            int low = 0, high = items.Count;
            while (low < high)
            {
                int middle = low + (high - low) / 2;
                if (comparer.Compare(items[middle], item) <= 0)
                {
                    low = middle + 1;
                }
                else
                {
                    high = middle;
                }
            }
            return low;
        }
    }
}
