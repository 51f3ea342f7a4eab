/*
 * Keeps the single, application-wide set of checked file view models behind the multi-selection
 * check boxes. Callers pass either one FileVm or a group: a files provider, a sequence of
 * providers, or a sequence of view models. GetFileVms flattens groups, and add and remove act only
 * on entries whose membership really changes, forwarding MediaFileVm ones to the duplicates track
 * collection. Every change ends by notifying DummyProperty, which AfterPropertyChanged turns into
 * a refresh of both CountInfo objects, which share the same set. Library removals are mirrored by
 * dropping checked entries whose entity is no longer attached.
 */
namespace MediaManager
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Input;

    using Data;

    using ItemDisplay;

    using ManagedConfig;

    using ManagedInterfaces;

    using Model;

    using BelsaTra.Utils;

    using TabPlaylists;

    using ViewModel;

    /// <summary>
    /// Handles the checked items of the multiple selection.
    /// </summary>
    public class MultiSelectionManager : BindableObject
    {
        #region Public

        /// <summary>
        /// Gets the instance.
        /// </summary>
        public static MultiSelectionManager Instance { get; } = new MultiSelectionManager();

        /// <summary>
        /// Gets the checked media or file elements.
        /// </summary>
        public IEnumerable<FileVm> CheckedFiles => this.checkedFiles;

        /// <summary>
        /// Gets media tracks view model.
        /// </summary>
        public MediaTrackCollectionDuplicates MediaTracks => this.mediaTracks;

        /// <summary>
        /// Gets number of selected checkboxes.
        /// </summary>
        public CountInfo CountInfo { get; }

        /// <summary>
        /// Gets number of selected videos and audio checkboxes for duplicates tabs (Albums and Music lists).
        /// </summary>
        public CountInfo CountInfoDuplicatesMode { get; }

        /// <summary>
        /// Base for bindings.
        /// </summary>
        public object DummyProperty => new object();

        /// <summary>
        /// Gets toggle command for checkbox.
        /// </summary>
        public ICommand ToggleCommand { get; }

        /// <summary>
        /// Legal checking / unchecking. Using check boxes!
        /// </summary>
        /// <param name="item">Item to check/uncheck.</param>
        public void AddToCheckedList(object item)
        {
            var tuples = item as IEnumerable<IFilesProvider>;
            // A group is any of the three shapes GetFileVms understands; a lone FileVm is handled
            // below, and any other object changes nothing but still triggers the notification.
            if (tuples != null || item is IEnumerable<FileVm> || item is IFilesProvider)
            {
                var newVms = new List<FileVm>();
                // ToList snapshots the sequence first, so the set is not changed while a sequence
                // built over it is still being enumerated; only files newly added to the set are
                // passed on, so mediaTracks never receives a file twice.
                foreach (var tuple in GetFileVms(item).ToList())
                {
                    if (this.checkedFiles.Add(tuple))
                    {
                        newVms.Add(tuple);
                    }
                }

                this.mediaTracks.AddFiles(newVms.OfType<MediaFileVm>());
            }
            else if (item is FileVm vm)
            {
                if (this.checkedFiles.Add(vm))
                {
                    var mfVm = vm as MediaFileVm;
                    if (mfVm != null)
                    {
                        this.mediaTracks.AddFiles(new[] { mfVm });
                    }
                }
            }

            this.Notify(nameof(this.DummyProperty));
        }

        /// <summary>
        /// Legal checking / unchecking. Using check boxes!
        /// </summary>
        /// <param name="item">Item to check/uncheck.</param>
        public void RemoveFromCheckedList(object item)
        {
            var tuples = item as IEnumerable<IFilesProvider>;
            if (tuples != null || item is IEnumerable<FileVm> || item is IFilesProvider)
            {
                var removedVms = new List<FileVm>();
                // As when adding, only files that were really in the set are forwarded, keeping
                // mediaTracks in step with the MediaFileVm part of checkedFiles.
                foreach (var tuple in GetFileVms(item).ToList())
                {
                    if (this.checkedFiles.Remove(tuple))
                    {
                        removedVms.Add(tuple);
                    }
                }

                this.mediaTracks.RemoveFiles(removedVms.OfType<MediaFileVm>());
            }
            else if (item is FileVm vm)
            {
                if (this.checkedFiles.Remove(vm))
                {
                    var mfVm = vm as MediaFileVm;
                    if (mfVm != null)
                    {
                        this.mediaTracks.RemoveFiles(new[] { mfVm });
                    }
                }
            }

            this.Notify(nameof(this.DummyProperty));
        }

        /// <summary>
        /// Clears the checked list.
        /// </summary>
        public void ClearCheckedList()
        {
            this.checkedFiles.Clear();
            this.mediaTracks.Clear();
            this.Notify(nameof(this.DummyProperty));
        }

        #endregion

        #region Private

        #region Fields

        /// <summary>
        /// A hash set, so checking the same view model twice leaves one entry; it is handed to both
        /// CountInfo objects in the constructor.
        /// </summary>
        private readonly HashSet<FileVm> checkedFiles = new HashSet<FileVm>();

        private readonly MediaTrackCollectionDuplicates mediaTracks = new MediaTrackCollectionDuplicates(DuplicatesConfig.MusicDuplicates);

        #endregion

        /// <summary>
        /// Runs on first access to Instance, so MoManager.Instance.Data must already exist at that
        /// point; the collection handler is subscribed here.
        /// </summary>
        private MultiSelectionManager()
        {
            this.ToggleCommand = new RelayCommand<object>(this.OnToggleCommand);

            this.CountInfo = new CountInfo(this.checkedFiles);
            this.CountInfoDuplicatesMode = new CountInfo(this.checkedFiles, DuplicatesConfig.MusicDuplicates);

            MoManager.Instance.Data.CollectionChanged += this.OnDataChanged;
        }

        private void OnToggleCommand(object item)
        {
            // Indeterminate (null) and unchecked both lead to adding, so clicking a partly checked
            // group checks all of it; a group of three with one checked becomes fully checked.
            if (this.IsChecked(item) == true)
            {
                this.RemoveFromCheckedList(item);
            }
            else
            {
                this.AddToCheckedList(item);
            }
        }

        private void OnDataChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (!MediaManagerConfig.Instance.IsMultipleSelectionEnabled)
            {
                return;
            }

            // Only notifications that carry removed items matter; additions have no OldItems and
            // return here.
            if (e.OldItems == null)
            {
                return;
            }

            var files = e.OldItems.OfType<FileBase>();
            if (!files.Any())
            {
                return;
            }

            // When deleting, remove elements that have been deleted from the check list so that they do not remain as "invisible" requirement for further deletions.
            UIDispatcher.BeginInvokeIfNecessary(
                delegate
                {
                    // The sweep tests every checked entry for a detached entity, not only the
                    // removed items, and runs on the UI thread; the list is an
                    // IEnumerable<FileVm>, so it takes the group path of RemoveFromCheckedList.
                    var removable = this.checkedFiles.Where(f => !f.Entity.IsAttached).ToList();
                    this.RemoveFromCheckedList(removable);
                });
        }

        /// <summary>
        /// Gets checked state for specific item (or null if indeterminate).
        /// </summary>
        public bool? IsChecked(object item)
        {
            if (item is IEnumerable<IFilesProvider> || item is IEnumerable<FileVm> || item is IFilesProvider)
            {
                // An empty group has nothing outside the set, so it counts as all checked and
                // returns true. Both tests enumerate GetFileVms again, so a provider's Files is
                // read twice.
                var allCheckedTuples = !this.GetFileVms(item).Except(this.checkedFiles).Any();
                var allUncheckedTuples = !this.GetFileVms(item).Intersect(this.checkedFiles).Any();

                if (allCheckedTuples)
                {
                    return true;
                }

                if (allUncheckedTuples)
                {
                    return false;
                }

                return null;
            }

            // ReSharper disable once ConvertIfStatementToReturnStatement
            if (item is FileVm vm)
            {
                return this.checkedFiles.Contains(vm);
            }

            return false;
        }

        /// <summary>
        /// The order of the tests decides which shape wins for an object matching several; anything
        /// else gives an empty list, so it neither checks nor unchecks.
        /// </summary>
        internal IEnumerable<FileVm> GetFileVms(object item)
        {
            if (item is IEnumerable<IFilesProvider> tuples)
            {
                return tuples.SelectMany(f => f.Files);
            }

            if (item is IEnumerable<FileVm> vms)
            {
                return vms;
            }

            if (item is IFilesProvider provider)
            {
                return provider.Files;
            }

            return new List<FileVm>();
        }

        /// <summary>
        /// Called when property has been changed.
        /// </summary>
        protected override void AfterPropertyChanged(string propertyName)
        {
            if (propertyName == nameof(this.DummyProperty))
            {
                this.UpdateCount();
            }
        }

        private void UpdateCount()
        {
            this.CountInfo.UpdateCount();
            this.CountInfoDuplicatesMode.UpdateCount();
        }

        #endregion
    }
}
