/*
 * An IndexUploader built with no manager or device, whose OnHandleFiles discards every batch.
 */
using MediaManager.Model;

namespace MediaManager.Mbs
{
	internal class NullIndexUploader : IndexUploader
	{
		#region Constructors

		public NullIndexUploader()
			: base(null, null)
		{ }

		#endregion

		#region Protected Methods

		protected override void OnHandleFiles(MediaFile[] files, Action action)
		{ }

		#endregion
	}
}
