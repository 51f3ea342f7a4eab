/*
 * A node of the category tree that filters media files by a category type. All passes everything,
 * Audio and Video test the entity flags, and any other type is cast to a media type and compared.
 * Nodes other than All listen for IsPlaying messages and mirror the playing state of any MAE file
 * they pass. The count info is created on first use and refreshed after each update.
 */
using System;
using System.Linq;

using GalaSoft.MvvmLight.Messaging;

using GlobalPlayer;

using ManagedInterfaces;

using MediaManager.ItemDisplay;
using MediaManager.SpecializedCollections;
using MediaManager.ViewModel;
using MediaManager.ViewModel.FilesView;

namespace MediaManager.TabMae
{
	public class CategoryItemView : MediaFilesCollection, ITreeNode
	{
		private CountInfo countInfo;

		public CategoryItemView(CategoryItemTypes type, IOutputCollection<MediaFileVm> parent)
			: base(parent)
		{
			this.Type = type;
			// The All node never subscribes, so its IsPlaying stays false.
			if (type != CategoryItemTypes.All)
			{
				Messenger.Default.Register<PropertyChangedMessage>(this, this.OnPropertyChanged);
			}
		}

		public CategoryItemTypes Type { get; private set; }

		public CountInfo CountInfo
		{
			get { return this.countInfo ?? (this.countInfo = new CountInfo(this, null)); }
		}

		public bool IsPlaying { get; private set; }

		#region ITreeNode Members

		ITreeNode ITreeNode.Parent
		{
			get { return this.Parent as ITreeNode; }
		}

		#endregion

		public override bool Pass(MediaFileVm file)
		{
            var f = file as MediaFileListVm;
            
            switch (this.Type)
			{
				case CategoryItemTypes.All:
					return true;
				case CategoryItemTypes.Audio:
					return f.Entity.IsAudio;
				case CategoryItemTypes.Video:
					return f.Entity.IsVideo;
				default:
					// Relies on each remaining CategoryItemTypes value having the same number as
					// the matching MediaTypes value.
					return f.Entity.MediaType == (MediaTypes)this.Type;
			}
		}

		protected override void OnUpdated()
		{
			// Until CountInfo has been read there is no count to refresh.
			if (this.countInfo != null)
				this.countInfo.UpdateCount();
		}

		private void OnPropertyChanged(PropertyChangedMessage message)
		{
			var fileItem = message.Sender as MediaFileItemDisplayData;
			if (fileItem != null && message.PropertyNames.Contains("IsPlaying"))
			{
				if (fileItem.MediaFileVm.Entity.IsMae && this.Pass(fileItem.MediaFileVm))
				{
					// The last matching message wins, so with several matching files the most
					// recent one sets the state.
					this.IsPlaying = fileItem.IsPlaying;
					this.Notify("IsPlaying");
				}
			}
		}

		public override string ToString()
		{
			return this.Type.ToString();
		}
	}
}
