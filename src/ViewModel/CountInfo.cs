using System;
using System.Collections.Generic;
using System.Linq;
using ManagedInterfaces;

namespace MediaManager.ViewModel
{
    /// <summary>
    /// Number of items of a set of files, refreshed on request. With a duplicates config the
    /// versions of one song count once.
    /// </summary>
    public class CountInfo : BindableObject
    {
        private readonly IEnumerable<FileVm> files;
        private readonly DuplicatesConfig duplicates;
        private int count;

        public CountInfo(IEnumerable<FileVm> files, DuplicatesConfig duplicates = null)
        {
            this.files = files ?? new FileVm[0];
            this.duplicates = duplicates;
            count = Compute();
        }

        public int Count => count;

        /// <summary>
        /// Counts the files again and tells the bindings when the number changed.
        /// </summary>
        public void UpdateCount()
        {
            SetAndNotify(ref count, Compute(), nameof(Count));
        }

        private int Compute()
        {
            FileVm[] snapshot;
            try
            {
                snapshot = files.Where(f => f != null).ToArray();
            }
            catch (InvalidOperationException)
            {
                // The set changed while it was read; the next update counts again.
                return count;
            }

            if (duplicates == null)
                return snapshot.Length;

            return snapshot.Select(f => f is MediaFileVm mediaFile ? duplicates.GetDuplicatesKey(mediaFile) : f)
                .Distinct()
                .Count();
        }
    }
}
