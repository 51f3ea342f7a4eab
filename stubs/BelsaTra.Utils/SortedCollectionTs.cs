// Stand-in for the maker's thread-safe sorted collection: a sorted list behind a reader/writer lock, mirrored into an observable list on request.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;

namespace BelsaTra.Utils
{
    /// <summary>
    /// Thread-safe collection kept sorted by its comparer. Changes are made at once under a write
    /// lock; the bindable <see cref="ObservableList"/> follows them only when
    /// <see cref="UpdateObservableList"/> is called (on the UI thread). Enumerating gives a snapshot.
    /// </summary>
    public class SortedCollectionTs<T> : ManagedInterfaces.BindableObject, IEnumerable<T>
    {
        /// <summary>
        /// A change of the observable list larger than this is published as one reset.
        /// </summary>
        private const int ResetThreshold = 100;

        private readonly ReaderWriterLockSlim lockSlim = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);
        private readonly SortedList<T> items = new SortedList<T>();
        private volatile bool cancellationRequested;
        private readonly ThreadLocal<int?> addPosition = new ThreadLocal<int?>();

        /// <summary>
        /// The bindable copy of the items, brought up to date by UpdateObservableList.
        /// </summary>
        public ObservableList<T> ObservableList { get; } = new ObservableList<T>();

        /// <summary>
        /// Raised on the UI thread after each UpdateObservableList.
        /// </summary>
        public event EventHandler Updated;

        public string DebugName { get; set; }

        /// <summary>
        /// When set, named locked operations are written to the debug output.
        /// </summary>
        public bool DebugLog { get; set; }

        /// <summary>
        /// Tells users that the collection is filled by its owner and not meant to be edited from
        /// outside.
        /// </summary>
        public bool IsReadOnly { get; protected set; }

        public IComparer<T> Comparer
        {
            get => items.Comparer;
            set => OnSetComparer(value);
        }

        /// <summary>
        /// When false, adding an item that is already present does nothing.
        /// </summary>
        public bool AllowDuplicates
        {
            get => items.AllowDuplicates;
            set => items.AllowDuplicates = value;
        }

        public int Count => Read(() => items.Count);

        public T this[int index] => Read(() => items[index]);

        /// <summary>
        /// Sets the comparer and sorts the items by it.
        /// </summary>
        protected void OnSetComparer(IComparer<T> comparer)
        {
            Write(() => items.Comparer = comparer);
        }

        /// <summary>
        /// Every add goes through this method, also those of AddNoSorting, Insert and SetAll, so a
        /// derived collection that passes its adds on sees them all.
        /// </summary>
        public virtual void Add(params T[] newItems)
        {
            int? position = addPosition.Value;
            addPosition.Value = null;
            if (newItems.Length > 0)
            {
                Write(() =>
                {
                    if (position == null)
                    {
                        items.AddRange(newItems);
                    }
                    else if (position < 0)
                    {
                        items.AddUnsorted(newItems);
                    }
                    else
                    {
                        items.InsertAt(position.Value, newItems);
                    }
                });
            }
        }

        /// <summary>
        /// Appends the items at the end without sorting them in.
        /// </summary>
        protected void AddNoSorting(params T[] newItems)
        {
            AddAt(-1, newItems);
        }

        /// <summary>
        /// Puts the items at the given position, whatever the comparer says.
        /// </summary>
        public virtual void Insert(int index, params T[] newItems)
        {
            AddAt(index, newItems);
        }

        /// <summary>
        /// Has the next Add of this thread put the items at the position (below 0: at the end).
        /// </summary>
        private void AddAt(int position, T[] newItems)
        {
            addPosition.Value = position;
            try
            {
                Add(newItems);
            }
            finally
            {
                addPosition.Value = null;
            }
        }

        /// <summary>
        /// Returns true when at least one of the items was present and removed.
        /// </summary>
        public virtual bool Remove(params T[] oldItems)
        {
            if (oldItems.Length == 0)
            {
                return false;
            }
            bool removed = false;
            Write(() =>
            {
                foreach (var item in oldItems)
                {
                    removed |= items.Remove(item) >= 0;
                }
            });
            return removed;
        }

        public void RemoveAt(int index)
        {
            Write(() => items.RemoveAt(index));
        }

        public int RemoveAll(Predicate<T> match)
        {
            int count = 0;
            Write(() => count = items.RemoveAll(match));
            return count;
        }

        /// <summary>
        /// Replaces all items by the given ones, sorted.
        /// </summary>
        public void SetAll(IEnumerable<T> newItems)
        {
            var list = newItems.ToArray();
            Clear();
            Add(list);
        }

        public virtual void Clear()
        {
            Write(() => items.Clear());
        }

        /// <summary>
        /// Returns the index of the item, or -1 when it is not present.
        /// </summary>
        public int IndexOf(T item)
        {
            int index = Read(() => items.IndexOf(item));
            return index >= 0 ? index : -1;
        }

        public bool Contains(T item)
        {
            return Read(() => items.Contains(item));
        }

        public int FindIndex(Predicate<T> match)
        {
            return Read(() => items.FindIndex(match));
        }

        public virtual void Sort()
        {
            Write(() => items.Sort());
        }

        /// <summary>
        /// Asks work running on this collection to stop: ThrowIfCancellationRequested throws inside
        /// the collection's own locked work until the next change of the collection starts.
        /// </summary>
        public virtual void Cancel()
        {
            cancellationRequested = true;
        }

        protected void ThrowIfCancellationRequested()
        {
            // Outside its own locked work (e.g. while a parent passes on added items) nothing of
            // this collection is running that a Cancel could have meant.
            if (cancellationRequested && (lockSlim.IsUpgradeableReadLockHeld || lockSlim.IsWriteLockHeld))
            {
                throw new OperationCanceledException($"{DebugName}: cancelled");
            }
        }

        /// <summary>
        /// Runs the action while holding the write lock, so no other thread reads or changes the
        /// collection meanwhile.
        /// </summary>
        public void ExecuteWithWriteLock(Action action, string name = null)
        {
            Log(name);
            Write(action);
        }

        /// <summary>
        /// Runs the action while holding the upgradeable lock: other threads may still read, and
        /// the action may change the collection.
        /// </summary>
        public void ExecuteWithUpgradeableLock(Action action, string name = null)
        {
            Log(name);
            lockSlim.EnterUpgradeableReadLock();
            try
            {
                cancellationRequested = false;
                action();
            }
            finally
            {
                lockSlim.ExitUpgradeableReadLock();
            }
        }

        /// <summary>
        /// Brings the observable list up to date with the items; called on the UI thread. Only the
        /// changed stretch is replaced, so bindings see single adds and removes; a large change is
        /// published as a reset.
        /// </summary>
        public virtual void UpdateObservableList()
        {
            // One update at a time, as on the one UI thread of the host.
            lock (ObservableList)
            {
                UpdateObservableListCore();
            }
        }

        private void UpdateObservableListCore()
        {
            var current = Read(() => items.ToArray());
            var list = ObservableList;
            var equality = EqualityComparer<T>.Default;

            int prefix = 0;
            int maxPrefix = Math.Min(list.Count, current.Length);
            while (prefix < maxPrefix && equality.Equals(list[prefix], current[prefix]))
            {
                prefix++;
            }
            int suffix = 0;
            int maxSuffix = maxPrefix - prefix;
            while (suffix < maxSuffix && equality.Equals(list[list.Count - 1 - suffix], current[current.Length - 1 - suffix]))
            {
                suffix++;
            }

            int removeCount = list.Count - prefix - suffix;
            int insertCount = current.Length - prefix - suffix;
            if (removeCount > 0 || insertCount > 0)
            {
                if (removeCount + insertCount > ResetThreshold)
                {
                    list.SetAll(current);
                }
                else
                {
                    list.RemoveRange(prefix, removeCount);
                    list.InsertRange(prefix, current.Skip(prefix).Take(insertCount));
                }
            }
            OnUpdated();
            Updated?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Called after each UpdateObservableList, before Updated is raised.
        /// </summary>
        protected virtual void OnUpdated()
        {
        }

        public IEnumerator<T> GetEnumerator()
        {
            return ((IEnumerable<T>)Read(() => items.ToArray())).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        private TResult Read<TResult>(Func<TResult> read)
        {
            lockSlim.EnterReadLock();
            try
            {
                return read();
            }
            finally
            {
                lockSlim.ExitReadLock();
            }
        }

        private void Write(Action write)
        {
            lockSlim.EnterWriteLock();
            try
            {
                cancellationRequested = false;
                write();
            }
            finally
            {
                lockSlim.ExitWriteLock();
            }
        }

        private void Log(string name)
        {
            if (DebugLog && name != null)
            {
                Debug.WriteLine($"{DebugName}: {name}");
            }
        }
    }
}
