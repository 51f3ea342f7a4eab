using System.Collections.Generic;

namespace MediaManager.EF
{
	/// <summary>
	/// What MoDb needs of each of its sets, whatever the entity type.
	/// </summary>
	internal interface IDbSet
	{
		/// <summary>
		/// Returns the set's file with the pending changes applied, or null without changes.
		/// Validation errors are added to <paramref name="validationErrors"/>.
		/// </summary>
		PendingSave PrepareSave(List<string> validationErrors);

		void DiscardChanges();
	}
}
