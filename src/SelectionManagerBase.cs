namespace MediaManager
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;

    using ManagedInterfaces;

    using BelsaTra.Utils;

    using ViewModel;

    /// <summary>
    /// Keeps the items selected in a tab's file list. Files can be queued for selection; they are
    /// selected once the tab's list has been updated and shows them.
    /// </summary>
    public abstract class SelectionManagerBase : BindableObject
    {
        #region Public

        /// <summary>
        /// Gets the tab view model.
        /// </summary>
        public TabBaseVm TabVm { get; }

        /// <summary>
        /// Gets the selected items of the file list (files or the list items showing them).
        /// </summary>
        public ObservableList<object> SelectedItems { get; } = new ObservableList<object>();

        #endregion

        #region Internal

        /// <summary>
        /// The files are selected after the next update of the tab's list that shows any of them.
        /// A later call replaces the queued files.
        /// </summary>
        internal void SelectFilesAfterUpdate(params FileVm[] files)
        {
            this.filesToSelect = files;
        }

        #endregion

        #region Protected

        protected SelectionManagerBase(TabBaseVm tabVm)
        {
            this.TabVm = tabVm;

            // The tab's list exists only once the tab is initialized.
            tabVm.RunAfterInitialization(() => tabVm.RegisterUpdatedHandler(this.OnListUpdated));
        }

        /// <summary>
        /// Gives the list items that show the files. A null device means the lists of all devices.
        /// By default the list shows the files themselves.
        /// </summary>
        protected virtual IEnumerable<object> ConvertFilesForSelection(DeviceVm device, IEnumerable<FileVm> files)
        {
            return files;
        }

        #endregion

        #region Private

        private FileVm[] filesToSelect;

        private void OnListUpdated(object sender, EventArgs e)
        {
            var files = this.filesToSelect;
            if (files == null)
            {
                return;
            }

            // Queued files stay queued until an update shows at least one of them.
            if (this.TrySelectFiles(files))
            {
                Interlocked.CompareExchange(ref this.filesToSelect, null, files);
            }
        }

        private bool TrySelectFiles(FileVm[] files)
        {
            var items = this.ConvertFilesForSelection(null, files.Where(f => f != null)).Where(i => i != null).Distinct().ToList();
            if (items.Count == 0)
            {
                return false;
            }

            UIDispatcher.BeginInvokeIfNecessary(
                delegate
                {
                    this.SelectedItems.SetAll(items);
                    this.Notify(nameof(this.SelectedItems));
                });
            return true;
        }

        #endregion
    }
}
