// Stand-in for the maker's observable list: an ObservableCollection with range operations that bindings can follow.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

namespace BelsaTra.Utils
{
    /// <summary>
    /// ObservableCollection with range operations. Inserting or removing a range raises one event
    /// per item (which every binding understands); SetAll raises a single reset.
    /// </summary>
    public class ObservableList<T> : ObservableCollection<T>
    {
        public void AddRange(IEnumerable<T> items)
        {
            InsertRange(Count, items);
        }

        public void InsertRange(int index, IEnumerable<T> items)
        {
            foreach (var item in items.ToList())
            {
                Insert(index++, item);
            }
        }

        public void RemoveRange(int index, int count)
        {
            for (int i = 0; i < count; i++)
            {
                RemoveAt(index);
            }
        }

        /// <summary>
        /// Removes every item that matches and returns how many were removed.
        /// </summary>
        public int RemoveWhere(Func<T, bool> match)
        {
            int removed = 0;
            for (int i = Count - 1; i >= 0; i--)
            {
                if (match(this[i]))
                {
                    RemoveAt(i);
                    removed++;
                }
            }
            return removed;
        }

        /// <summary>
        /// Replaces all items by the given ones with a single reset notification.
        /// </summary>
        public void SetAll(IEnumerable<T> items)
        {
            CheckReentrancy();
            var list = items.ToList();
            Items.Clear();
            foreach (var item in list)
            {
                Items.Add(item);
            }
            OnReset();
        }

        /// <summary>
        /// Tells the bindings that the whole list changed.
        /// </summary>
        protected void OnReset()
        {
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(Count)));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
    }
}
