/*
 * Groups the media files of one main category by the category each file belongs to, with one
 * CategoryGroup per key under this collection. It passes files whose media type equals the
 * category's, mirrors IsPlaying messages for matching MAE files, and counts the files of all its
 * groups, refreshing that count after every update. No all-items group is kept up to date.
 * CategoryGroup points back to its owning collection so the tree can be walked upward.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using GalaSoft.MvvmLight.Messaging;

using GlobalPlayer;

using ManagedInterfaces;

using MediaManager.ItemDisplay;
using MediaManager.SpecializedCollections;
using MediaManager.SpecializedCollections.Grouping;
using MediaManager.ViewModel;
using MediaManager.ViewModel.FilesView;

namespace MediaManager.TabMae
{
	public class GroupedCategoriesCollection :
		GroupedFilesCollection<CategoryVm>,
		IMediaFilesFilter,
		IFilesProvider,
		ITreeNode
	{
		private CountInfo countInfo;

		public GroupedCategoriesCollection(CategoryVm category, IOutputCollection<MediaFileVm> parent, Func<MediaFileVm, CategoryVm> groupSelector)
			: base(parent, groupSelector)
		{
			this.Category = category;
			Messenger.Default.Register<PropertyChangedMessage>(this, this.OnPropertyChanged);
		}

		public CategoryVm Category { get; private set; }

		public CountInfo CountInfo
		{
			// Counts the flattened items of every group, read lazily through Files.
			get { return this.countInfo ?? (this.countInfo = new CountInfo(this.Files, null)); }
		}

		public IEnumerable<FileVm> Files
		{
			// Re-evaluated on each enumeration, so it always reflects the current groups.
			get { return this.SelectMany(c => c.Items); }
		}

		public bool IsPlaying { get; private set; }
		ITreeNode ITreeNode.Parent
		{
			get { return this.Parent as ITreeNode; }
		}

		protected override GroupItem<MediaFileVm, CategoryVm> CreateGroup(GroupItemType type, CategoryVm category)
		{
			// The group type is ignored; every group is made as a Normal group tied to this
			// collection.
			return new CategoryGroup(category, this);
		}

		protected override void UpdateAllItemsGroup()
		{
		}

		public bool Pass(MediaFileVm file)
		{
			// Only the media type is compared, so a file of another category with the same media
			// type still passes.
			return file.Entity.MediaType == this.Category.MediaType;
		}

		private void OnPropertyChanged(PropertyChangedMessage message)
		{
			var fileItem = message.Sender as MediaFileItemDisplayData;

			if (fileItem != null && message.PropertyNames.Contains("IsPlaying"))
			{
				if (fileItem.MediaFileVm.Entity.IsMae && this.Pass(fileItem.MediaFileVm))
				{
					// The last matching message wins, so with several playing files the most
					// recent one sets the state.
					this.IsPlaying = fileItem.IsPlaying;
					this.Notify("IsPlaying");
				}
			}
		}

		protected override void OnUpdated()
		{
			if (this.countInfo != null)
				this.countInfo.UpdateCount();
		}
	}

	public class CategoryGroup : FileGroup<CategoryVm>, ITreeNode
	{
		public CategoryGroup(CategoryVm category, GroupedCategoriesCollection parent)
			: base(GroupItemType.Normal, category)
		{
			this.Parent = parent;
		}

		/// <summary>
		/// Hides the base Parent with the typed owning collection, which the tree interface then
		/// exposes.
		/// </summary>
		public new GroupedCategoriesCollection Parent { get; private set; }
		#region ITreeNode Members

		ITreeNode ITreeNode.Parent
		{
			get { return this.Parent as ITreeNode; }
		}

		#endregion
	}
}
