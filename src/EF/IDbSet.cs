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
		/// Validation errors are added to <paramref name="validationErrors"/>, the entities they
		/// name to <paramref name="invalidEntities"/>.
		/// </summary>
		PendingSave PrepareSave(List<string> validationErrors, List<object> invalidEntities);

		void DiscardChanges();
	}
}
