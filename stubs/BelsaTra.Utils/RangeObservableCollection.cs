// Stand-in for the maker's range observable collection: an ObservableCollection whose range changes raise a single reset.
using System.Collections.Generic;
using System.Linq;

namespace BelsaTra.Utils
{
    public class RangeObservableCollection<T> : ObservableList<T>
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
    }
}
