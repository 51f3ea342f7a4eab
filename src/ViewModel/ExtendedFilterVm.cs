namespace MediaManager.ViewModel
{
	/// <summary>
	/// Filter of the media file tabs: the free text plus the audio/video, recorded and reviewed
	/// choices. A file passes when it passes every criterion; "All" applies no restriction.
	/// </summary>
	public class ExtendedFilterVm : FilterBaseVm
	{
		private AudioVideoModes audioVideoMode = AudioVideoModes.All;
		private RecordedModes recordedMode = RecordedModes.All;
		private ReviewModes reviewMode = ReviewModes.All;

		public AudioVideoModes AudioVideoMode
		{
			get { return this.audioVideoMode; }
			set { this.SetInternal(ref this.audioVideoMode, value, nameof(this.AudioVideoMode)); }
		}

		public RecordedModes RecordedMode
		{
			get { return this.recordedMode; }
			set { this.SetInternal(ref this.recordedMode, value, nameof(this.RecordedMode)); }
		}

		public ReviewModes ReviewMode
		{
			get { return this.reviewMode; }
			set { this.SetInternal(ref this.reviewMode, value, nameof(this.ReviewMode)); }
		}

		/// <summary>
		/// True when no criterion restricts the files.
		/// </summary>
		public bool IsDefault
		{
			get
			{
				return !this.IsFiltering && this.audioVideoMode == AudioVideoModes.All &&
					this.recordedMode == RecordedModes.All && this.reviewMode == ReviewModes.All;
			}
		}

		public virtual bool Pass(MediaFileVm file)
		{
			var mf = file.Entity;

			switch (this.audioVideoMode)
			{
				case AudioVideoModes.Audio:
					if (!mf.IsAudio)
						return false;
					break;
				case AudioVideoModes.Video:
					if (!mf.IsVideo)
						return false;
					break;
				case AudioVideoModes.Other:
					if (mf.IsAudio || mf.IsVideo)
						return false;
					break;
			}

			// A file with a source was recorded; a file without one was added from elsewhere.
			if (this.recordedMode != RecordedModes.All && (mf.SourceType > 0) != (this.recordedMode == RecordedModes.Recorded))
				return false;

			if (this.reviewMode != ReviewModes.All && mf.IsReviewed != (this.reviewMode == ReviewModes.Reviewed))
				return false;

			return !this.IsFiltering || this.PassText(file);
		}

		/// <summary>
		/// Only called while there is filter text. By default the text may match the title, artist,
		/// album artist, album or genre.
		/// </summary>
		protected virtual bool PassText(MediaFileVm file)
		{
			var mf = file.Entity;
			return this.PassText(file.NormalizedTitle) || this.PassText(mf.NormalizedArtist) ||
				this.PassText(mf.NormalizedAlbumArtist) || this.PassText(mf.NormalizedAlbum) ||
				this.PassText(mf.NormalizedGenre);
		}

		/// <summary>
		/// Resets every criterion, then notifies the changed state once.
		/// </summary>
		public void ResetToDefault()
		{
			this.OnResetToDefault();
			this.Notify(nameof(this.Text));
			this.Notify(nameof(this.IsFiltering));
			this.Notify(nameof(this.AudioVideoMode));
			this.Notify(nameof(this.RecordedMode));
			this.Notify(nameof(this.ReviewMode));
			this.Notify(nameof(this.IsDefault));
		}

		/// <summary>
		/// Sets the fields without notifications; ResetToDefault notifies afterwards.
		/// </summary>
		protected virtual void OnResetToDefault()
		{
			this.ClearText();
			this.audioVideoMode = AudioVideoModes.All;
			this.recordedMode = RecordedModes.All;
			this.reviewMode = ReviewModes.All;
		}

		/// <summary>
		/// Sets a filter criterion and notifies it together with IsDefault.
		/// </summary>
		protected bool SetInternal<T>(ref T field, T value, string propertyName)
		{
			if (!this.SetAndNotify(ref field, value, propertyName))
				return false;

			this.Notify(nameof(this.IsDefault));
			return true;
		}

		protected override void OnFilterChanged()
		{
			this.Notify(nameof(this.IsDefault));
		}
	}
}
