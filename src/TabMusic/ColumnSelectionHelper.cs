/*
 * Keeps one grouped column's selection (genres, artists or albums) as a target: the All group, the
 * Other group, or a set of entity identifiers. That target filters files through Pass and rebuilds
 * the visible SelectedItems list. Initialize must be called first to supply the groups.
 * Code-driven resyncs run UpdateRealSelection inside the manager's ChangeSelection, so the
 * CollectionChanged handler ignores them. Only user edits reach OnSelectionChangedByUser, which
 * rewrites the target from the chosen groups and raises the three selection events.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using ManagedInterfaces;
using MediaManager.SpecializedCollections;
using MediaManager.Utils;
using MediaManager.ViewModel;
using MediaManager.ViewModel.FilesView;
using BelsaTra.Utils;

namespace MediaManager.TabMusic
{
    public class ColumnSelectionHelper<T> : BindableObject where T : EntityVm
    {
        private readonly MusicSelectionManager selectionManager;
        /// <summary>
        /// Starts true, so a new column passes every file and resyncs to the All group.
        /// </summary>
        private bool isAllItemTargeted = true;
        private bool isOtherItemTargeted = false;

        /// <summary>
        /// Identifiers of the targeted normal groups; each retarget assigns a fresh set rather than
        /// editing this one.
        /// </summary>
        private HashSet<object> targetIdentifiers = new HashSet<object>();

        private IEnumerable<FileGroup<T>> items = new List<FileGroup<T>>();

        public ObservableList<FileGroup<T>> SelectedItems { get; } = new ObservableList<FileGroup<T>>();

        /// <summary>
        /// What Pass returns when nothing at all is targeted.
        /// </summary>
        public bool PassOnEmptyTarget { get; set; } = true;

        public ColumnSelectionHelper(MusicSelectionManager selectionManager)
        {
            SelectedItems.CollectionChanged += SelectedItems_CollectionChanged;
            this.selectionManager = selectionManager;
        }

        private bool IsTargetEmpty
            => targetIdentifiers.Count == 0 && !isAllItemTargeted && !isOtherItemTargeted;

        public bool IsAllItemTargeted => isAllItemTargeted;

        internal void Initialize(GroupedFilesCollection<T> items)
        {
            this.items = items.OfType<FileGroup<T>>();
            // Each time the grouped collection reports an update, the visible selection is rebuilt
            // from the unchanged target.
            items.Updated += (s, e) => UpdateRealSelection();
        }

        private void SetTarget(bool allItem, bool otherItem, IEnumerable<object> identifiers)
        {
            isAllItemTargeted = allItem;
            isOtherItemTargeted = otherItem;
            targetIdentifiers = new HashSet<object>(identifiers ?? Enumerable.Empty<object>());
        }

        private void SetTarget(IEnumerable<FileGroup<T>> fileGroups)
        {
            // Every kind of chosen group is recorded: for example All plus genre A sets the All
            // flag and identifier A, and Pass then lets everything through because its All check
            // comes first.
            var groups = fileGroups?.ToList() ?? new List<FileGroup<T>>();
            SetTarget(groups.Any(v => v.IsAllItem), groups.Any(v => v.IsOtherItem),
                groups.Where(v => v.IsNormalItem).Select(v => v.Key.Entity.Identifier));
        }

        public void TargetName(string name)
        {
            // An empty or null name means the Other group; any other name is turned into an
            // identifier first.
            if (string.IsNullOrEmpty(name))
                TargetOtherItem();
            else
                TargetIdentifier(IdentifierUtils.GetIdentifier(name));
        }
        public void TargetIdentifier(object identifier)
        {
            if (identifier == null)
                TargetOtherItem();
            else
                SetTarget(false, false, new[] { identifier });
        }
        public void TargetIdentifiers(IEnumerable<object> identifiers)
        {
            SetTarget(false, false, identifiers);
        }
        public void TargetAllItem()
        {
            SetTarget(true, false, null);
        }
        public void TargetOtherItem()
        {
            SetTarget(false, true, null);
        }
        public void ClearTarget()
        {
            SetTarget(false, false, null);
        }

        /// <summary>
        /// Worked case: with Other and identifier A targeted, a file whose entity is null passes,
        /// one with A passes and one with B fails.
        /// </summary>
        internal bool Pass(EntityVm vm)
        {
            if (IsTargetEmpty)
                return PassOnEmptyTarget;
            if (isAllItemTargeted)
                return true;
            if (isOtherItemTargeted && vm == null)
                return true;
            // A null vm gets here only when Other isn't targeted, and is then looked up as a null
            // identifier.
            return targetIdentifiers.Contains(vm?.Entity.Identifier);
        }

        internal void UpdateRealSelection()
        {
            var selectedGroups = new List<FileGroup<T>>();
            if (isAllItemTargeted)
            {
                // If no All group exists, every group is selected instead.
                var group = items.FirstOrDefault(f => f.IsAllItem);
                if (group != null)
                    selectedGroups.Add(group);
                else
                    selectedGroups.AddRange(items);
            }
            else
            {
                // Each targeted identifier is mapped to its normal group, and identifiers with no
                // group in the current items are dropped. The Other group, if targeted and
                // present, is appended after them.
                selectedGroups.AddRange(targetIdentifiers.Select(i => items.FirstOrDefault(f => f.IsNormalItem && Equals(f.Key.Entity.Identifier, i))).Where(f => f != null));
                if (isOtherItemTargeted)
                {
                    var group = items.FirstOrDefault(f => f.IsOtherItem);
                    if (group != null)
                        selectedGroups.Add(group);
                }
            }

            // Wrapped in ChangeSelection so the resulting CollectionChanged is not taken as a user
            // edit.
            selectionManager.ChangeSelection(() => SelectedItems.SetAll(selectedGroups));
        }

        private void SelectedItems_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Skips changes made by code, either inside ChangeSelection or while observable lists
            // are being bulk-updated.
            if (selectionManager.IsChangingSelection || InOutCollectionExtension.IsUpdatingObservableLists) return;
            selectionManager.ChangeSelection(OnSelectionChangedByUser);
        }

        private void OnSelectionChangedByUser()
        {
            SetTarget(SelectedItems);
            // SelectionChangingByUser runs first so the manager can retarget the other columns
            // before SelectionChanged listeners react.
            SelectionChangingByUser?.Invoke(this, EventArgs.Empty);
            SelectionChanged?.Invoke(this, EventArgs.Empty);
            SelectionChangedByUser?.Invoke(this, EventArgs.Empty);
        }

        internal void NotifySelectionChanged()
        {
            SelectionChanged?.Invoke(this, EventArgs.Empty);
        }

        internal event EventHandler SelectionChangingByUser;
        /// <summary>
        /// Each call adds another handler; the actions run in subscription order and cannot be
        /// removed.
        /// </summary>
        internal void AfterSelectionChangingByUser(Action action)
        {
            SelectionChangingByUser += (s, e) => action.Invoke();
        }

        internal event EventHandler SelectionChanged;
        internal void AfterSelectionChanged(Action action)
        {
            SelectionChanged += (s, e) => action.Invoke();
        }

        internal event EventHandler SelectionChangedByUser;
        internal void AfterSelectionChangedByUser(Action action)
        {
            SelectionChangedByUser += (s, e) => action.Invoke();
        }
    }
}
