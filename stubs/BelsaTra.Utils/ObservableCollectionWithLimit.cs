// Stand-in for the maker's limited observable collection: an ObservableCollection that holds no more than Limit items.
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelsaTra.Utils
{
    /// <summary>
    /// Keeps at most <see cref="Limit"/> items: an item inserted at or beyond the limit is dropped,
    /// and items pushed beyond it by an insert fall off the end.
    /// </summary>
    public class ObservableCollectionWithLimit<T> : ObservableList<T>
    {
        private int limit = int.MaxValue;

        public int Limit
        {
            get => limit;
            set
            {
                limit = Math.Max(0, value);
                TrimToLimit();
            }
        }

        /// <summary>
        /// True when the last SetAll was given more items than the limit holds.
        /// </summary>
        public bool HasMoreItems { get; private set; }

        /// <summary>
        /// An index at or beyond the limit drops the item; an index beyond the end appends it.
        /// </summary>
        public new void Insert(int index, T item)
        {
            if (index >= limit)
            {
                return;
            }
            base.Insert(Math.Min(index, Count), item);
        }

        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            TrimToLimit();
        }

        /// <summary>
        /// Replaces all items by the first Limit of the given ones (none when null is given).
        /// </summary>
        public new void SetAll(IEnumerable<T> items)
        {
            var all = (items ?? Enumerable.Empty<T>()).ToList();
            HasMoreItems = all.Count > limit;
            base.SetAll(all.Take(limit));
        }

        private void TrimToLimit()
        {
            while (Count > limit)
            {
                RemoveAt(Count - 1);
            }
        }
    }
}
