/*
 * View model of the MAE tab that chains filtered collections from the device files down to the
 * file list and builds the category tree shown on the left. OnInitializing wires the chain. The
 * filtered view keeps MAE files of allowed media types that pass the text filter, the category
 * tree hangs under an All node fed by that view, and the files view keeps what the selected
 * categories pass, sorted by the details comparer. Freeware builds put main-category groups
 * directly under All, while other builds split them under Video and Audio nodes. Selection, filter
 * and sort changes each rebuild the view they affect.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Data;

using TormeraComponents;

using ManagedInterfaces;

using MediaManager.DeviceConfig;
using MediaManager.Model;
using MediaManager.SpecializedCollections;
using MediaManager.Utils;
using MediaManager.ViewModel;
using MediaManager.ViewModel.FilesView;

using BelsaTra;
using BelsaTra.Utils;

namespace MediaManager.TabMae
{
    public class MaeTabVm : TabBaseVm
    {
		/// <summary>
		/// Root of the category tree; it passes every filtered file.
		/// </summary>
		private CategoryItemView allNode;
		private MediaFilesCollection filesView;
		/// <summary>
		/// Shared source for both the category tree and the files view.
		/// </summary>
		private InOutCollection<FileVm, MediaFileVm> filteredFilesView;

		internal MaeTabVm(DataVm dataVm, DeviceConfigVm deviceConfig) : base(dataVm, deviceConfig)
		{
			this.SelectionManager = new MaeSelectionManager(this);

			this.ViewOptions = new ViewOptionsVm();

			base.Filter = new ExtendedFilterVm();
			this.Sort.DefaultMediaFileComparer = MediaFileVm.DefaultComparer;
			// A change of the details sort description re-sorts the files view and republishes its
			// list; filesView is only assigned in OnInitializing.
			PropertyChangedHelper.IfPropertyChanged(
				this.Sort,
				() =>
				{
					this.filesView.Sort();
					this.filesView.UpdateObservableList();
				},
				new[] { "DetailsViewSortDescription" });
		}

		public CollectionView Categories { get; private set; }

		public IList Files // we need a IList type because ListCollectionView wants it
		{
			get { return this.filesView == null ? null : this.filesView.ObservableList; }
		}

		public override IEnumerable<FileVm> FilteredFiles
		{
            get
            {
	            // The field is null before initialization, so an empty list is returned then.
	            IEnumerable<FileVm> files = this.filteredFilesView;
	            return files ?? new List<FileVm>();
            }
		}

		internal IEnumerable<IMediaFilesFilter> AllLeftItems
		{
			get { return GetChildren(this.allNode); }
		}

		/// <summary>
		/// Walks the tree depth-first. A CategoryItemView adds only what lies under it, a grouped
		/// collection adds itself and then its groups, and a CategoryGroup adds itself. For
		/// example, All with Video holding group G with groups g1 and g2 yields G, g1, g2.
		/// </summary>
		private static IEnumerable<IMediaFilesFilter> GetChildren(object item)
		{
			var categoryItemView = item as CategoryItemView;
			if (categoryItemView != null)
			{
				foreach (var c in categoryItemView.ObservableChildren.SelectMany(GetChildren))
					yield return c;

				yield break;
			}

			var groupedCategoriesCollection = item as GroupedCategoriesCollection;
			if (groupedCategoriesCollection != null)
			{
				yield return groupedCategoriesCollection;
				foreach (var c in groupedCategoriesCollection.ObservableList.SelectMany(GetChildren))
					yield return c;

				yield break;
			}

			var categoryGroup = item as CategoryGroup;
			if (categoryGroup != null)
				yield return categoryGroup;
		}

		public new ExtendedFilterVm Filter
		{
			get { return base.Filter as ExtendedFilterVm; }
		}
		
		public MaeSelectionManager SelectionManager { get; private set; }

		protected override void OnInitializing()
		{
			base.OnInitializing();

			MaeSelectionManager selectionManager = this.SelectionManager;

			this.filteredFilesView =
				new InOutCollection<FileVm, MediaFileVm>(this.deviceFilesView, true)
				{
					DebugName = "InputFilter View",
					OutputFilter =
						f =>
						f.Entity.IsMae && IsMediaTypeAllowed(f.Entity.MediaType) &&
						this.Filter.Pass(f)
				};
            
			// A text change also resets the category selection, so every filter change goes
			// through Filter_PropertyChanged.
			this.Filter.PropertyChanged += this.Filter_PropertyChanged;

			this.allNode = new CategoryItemView(CategoryItemTypes.All, this.filteredFilesView);

			// Orders group keys by normalized name through CompareDefaultLast, with a null
			// category mapped to a null key.
			var categoryComparer = Comparer<CategoryVm>.Create(
				(x, y) => x.CompareDefaultLast(y, c => c != null ? c.Entity.NormalizedName : null));

			if (TormeraInfo.Instance.IsTormeraFreeware)
			{
				// OrderByDescending on IsAudio puts audio categories before video ones, since true
				// sorts above false.
				foreach (CategoryVm c in
					this.DataVm.AllCategories.Where(c => c.IsMainCategory && IsMediaTypeAllowed(c.MediaType)).
						OrderByDescending(c => c.MediaType.IsAudio()).ToList())
				{
					var category = c;
					// The group is not stored here; it is reached later as a child of its parent
					// node.
					var group = new GroupedCategoriesCollection(
						category,
						this.allNode,
						f => f.Category) { DebugName = category.Name };
					group.InputFilter = f => f.Entity.MediaType == category.MediaType;
					group.KeyComparer = categoryComparer;
				}
			}
			else
			{
				// Video and Audio nodes sit under All, and each main category of that kind becomes
				// a group under them.
				var video = new CategoryItemView(CategoryItemTypes.Video, this.allNode)
				{
					InputFilter = f => f.Entity.IsVideo
				};

				var audio = new CategoryItemView(CategoryItemTypes.Audio, this.allNode)
				{
					InputFilter = f => f.Entity.IsAudio
				};

				foreach (CategoryVm c in
					this.DataVm.AllCategories.Where(
						c => c.IsMainCategory && c.MediaType.IsVideo()))
				{
					var category = c;
					var group = new GroupedCategoriesCollection(category, video, f => f.Category);
					group.DebugName = category.Name;
					group.InputFilter = f => f.Entity.MediaType == category.MediaType;
					group.KeyComparer = categoryComparer;
				}

				foreach (
					CategoryVm c in this.DataVm.AllCategories.Where(c => c.IsMainCategory && c.MediaType.IsAudio()))
				{
					var category = c;
					var group = new GroupedCategoriesCollection(category, audio, f => f.Category);
					group.DebugName = category.Name;
					group.InputFilter = f => f.Entity.MediaType == category.MediaType;
					group.KeyComparer = categoryComparer;
				}
			}

			this.filesView =
				new MediaFilesCollection(this.filteredFilesView)
				{
					InputFilter = selectionManager.PassCategory,
					Comparer = this.Sort.DetailsViewMediaFileComparer
				};

			selectionManager.AfterSelectionChanged(() =>
			{
				// The reset is deferred through DelayHelper instead of running inside the
				// selection event.
				DelayHelper.Delay(10, () => this.filesView.ResetAndUpdate());
			});

			// ListCollectionView needs a list, so the single All node is wrapped in one to form
			// the tree root.
			var dummy = new List<CategoryItemView> { this.allNode };
			this.Categories = new ListCollectionView(dummy);
		}

		protected override void OnInitialized()
		{
			// Both properties are only assigned during initialization, so bindings are told to
			// read them again now.
			this.Notify("Categories");
			this.Notify("Files");
		}

		private void Filter_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			var filter = sender as ExtendedFilterVm;

			// Typing filter text resets the selection to the All node so no chosen category hides
			// matches; the filtered view is rebuilt in every case.
			if (e.PropertyName == "Text" && filter.IsFiltering)
			{
				this.SelectionManager.SelectCategoriesCommand.Execute(
					new IMediaFilesFilter[] { this.allNode });
			}

			this.filteredFilesView.ResetAndUpdate();
		}
        
		protected override IDeviceCollectionWrapper CreateDeviceCollectionWrapper(DeviceVm device)
		{
			// Search-result devices get no wrapper, and the caller receives null.
			if (device.IsSearchResults)
				return null;

			var deviceFilesView =
				new MediaFilesCollection(this.filesView)
				{
					InputFilter = f => f.Device == device,
					Comparer = MediaFileVm.DefaultComparer,
					DebugName = "Files View (" + device.Device.Name + ")"
				};

			// A view created after initialization missed the initial fill, so it is seeded with
			// the current files of the files view, which follow the category selection.
			if (this.IsInitialized)
				deviceFilesView.OnParentAdded(this.filesView.ToArray());

			return new DeviceCollectionWrapper(this, device, deviceFilesView);
		}

		internal override void RegisterUpdatedHandler(EventHandler updatedHandler)
		{
			// The handler fires on updates of the files view only.
			this.filesView.Updated += updatedHandler;
		}

		public static bool IsMediaTypeAllowed(MediaTypes mediaType)
		{
			// Outside freeware builds every media type is allowed.
			return !TormeraInfo.Instance.IsTormeraFreeware || mediaType.IsAllowedInTormeraFreeware();
		}
    }
}
