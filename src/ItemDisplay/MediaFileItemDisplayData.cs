using System.Collections.Generic;

using GalaSoft.MvvmLight.Messaging;

using MediaManager.ViewModel;

namespace MediaManager.ItemDisplay
{
	/// <summary>
	/// Display data of a single media file. A group row holding only this file is marked as a
	/// group: it keeps reading the group's files and is not played as the file itself. Property
	/// changes are sent as a PropertyChangedMessage, so other views showing the file follow its
	/// play state.
	/// </summary>
	public class MediaFileItemDisplayData : MoItemDisplayData
	{
		public MediaFileItemDisplayData(MediaFileVm mediaFileVm, IEnumerable<FileVm> files, bool isGroup)
			: base(files)
		{
			this.MediaFileVm = mediaFileVm;
			this.IsGroup = isGroup;
		}

		public MediaFileVm MediaFileVm { get; }

		public bool IsGroup { get; }

		protected override void AfterPropertyChanged(string propertyName)
		{
			base.AfterPropertyChanged(propertyName);
			Messenger.Default.Send(new PropertyChangedMessage(this, propertyName));
		}
	}
}
