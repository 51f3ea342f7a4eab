// Stand-in for the maker's range observable collection: an ObservableCollection whose range changes raise a single reset.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

namespace BelsaTra.Utils
{
    public class RangeObservableCollection<T> : ObservableCollection<T>
    {
        public void RemoveRange(IEnumerable<T> items)
        {
            CheckReentrancy();
            bool removed = false;
            foreach (var item in items.ToList())
            {
                removed |= Items.Remove(item);
            }
            if (removed)
            {
                OnReset();
            }
        }

        /// <summary>
        /// Replaces all items by the given ones.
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

        private void OnReset()
        {
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(Count)));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
    }
}
