using System.Collections.Generic;
using System.Linq;

using TormeraItems;

using MediaManager.ViewModel;

namespace MediaManager.ItemDisplay
{
	/// <summary>
	/// Display data of one or more files of the module: what the host's item panel shows and
	/// edits for them. The files are read live from the source, so Reload is enough to show a
	/// changed source.
	/// </summary>
	public class MoItemDisplayData : ItemDisplayData
	{
		private readonly IEnumerable<FileVm> files;
		private MoEditableData editableData;
		private bool isArtistSelected;
		private string primaryPicturePath;

		public MoItemDisplayData(IEnumerable<FileVm> files)
		{
			this.files = files ?? new FileVm[0];
		}

		public IEnumerable<FileVm> Files
		{
			get { return this.files; }
		}

		/// <summary>
		/// The editable tags of the media files; built on first read and again after Reload.
		/// </summary>
		public MoEditableData EditableData
		{
			get { return this.editableData ?? (this.editableData = new MoEditableData(this.files.OfType<MediaFileVm>().ToList())); }
		}

		/// <summary>
		/// True when the item stands for an artist, whose picture is then shown.
		/// </summary>
		public bool IsArtistSelected
		{
			get { return this.isArtistSelected; }
			set { this.SetAndNotify(ref this.isArtistSelected, value, nameof(this.IsArtistSelected)); }
		}

		/// <summary>
		/// The picture shown for the item. Unless one is set, it is the first picture of the
		/// files.
		/// </summary>
		public string PrimaryPicturePath
		{
			get
			{
				return this.primaryPicturePath ??
					this.files.OfType<MediaFileVm>().SelectMany(f => f.Entity.PicturePaths).FirstOrDefault();
			}
			set { this.SetAndNotify(ref this.primaryPicturePath, value, nameof(this.PrimaryPicturePath)); }
		}

		/// <summary>
		/// Only an item with at least one playable media file can start playing.
		/// </summary>
		public override bool CanStartPlay
		{
			get { return base.CanStartPlay && this.files.OfType<MediaFileVm>().Any(f => f.IsPlayable); }
		}

		/// <summary>
		/// The files changed: the editable data is built again when next read, and every property
		/// is notified.
		/// </summary>
		public void Reload()
		{
			this.editableData = null;
			this.NotifyAll();
		}
	}
}
