using ManagedInterfaces;

namespace MediaManager.ViewModel
{
	/// <summary>
	/// Free text filter of a tab. The text is normalized once when it is set; a value passes when
	/// its normalized form contains the normalized filter text. Hiding the filter clears the text.
	/// </summary>
	public class FilterBaseVm : BindableObject
	{
		private string text;
		private NormalizedString normalizedText;
		private bool isVisible;

		/// <summary>
		/// The normalized text is updated before Text and IsFiltering are notified, so handlers of
		/// the Text change already see the new filter.
		/// </summary>
		public string Text
		{
			get { return this.text; }
			set
			{
				if (this.text == value)
					return;

				this.text = value;
				this.normalizedText = string.IsNullOrWhiteSpace(value) ? null : value.Trim().ToNormalizedString();
				this.Notify(nameof(this.Text));
				this.Notify(nameof(this.IsFiltering));
				this.OnFilterChanged();
			}
		}

		/// <summary>
		/// True while there is filter text to match.
		/// </summary>
		public bool IsFiltering
		{
			get { return this.normalizedText != null; }
		}

		public bool IsVisible
		{
			get { return this.isVisible; }
			set
			{
				if (this.SetAndNotify(ref this.isVisible, value, nameof(this.IsVisible)) && !value)
					this.Text = null;
			}
		}

		/// <summary>
		/// Without filter text every value passes; otherwise a null value never passes.
		/// </summary>
		protected bool PassText(NormalizedString value)
		{
			if (!this.IsFiltering)
				return true;

			return value?.Normalized != null && value.Normalized.Contains(this.normalizedText.Normalized);
		}

		/// <summary>
		/// Clears the text without notifications, for a reset that notifies afterwards.
		/// </summary>
		protected void ClearText()
		{
			this.text = null;
			this.normalizedText = null;
		}

		/// <summary>
		/// Called after any filter criterion changed and was notified.
		/// </summary>
		protected virtual void OnFilterChanged()
		{
		}
	}
}
