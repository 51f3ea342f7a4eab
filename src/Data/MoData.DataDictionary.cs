using System.Linq;
using MediaManager.Model;

namespace MediaManager.Data
{
	internal partial class MoData
	{
		private partial class DataDictionary<T> where T : EntityBase
		{
			/// <summary>
			/// Moves an entity of this dictionary from its old identifier to its new one. An entity
			/// that is not kept here is left alone. Another entity already kept under the new
			/// identifier is replaced, as in CleanUp.
			/// </summary>
			public void ChangeIdentifier(IdentifierChangedMessage message)
			{
				if (!(message.Entity is T entity) || message.NewIdentifier == null)
				{
					return;
				}

				if (message.OldIdentifier != null
					&& internalDictionary.TryGetValue(message.OldIdentifier, out var stored)
					&& ReferenceEquals(stored, entity))
				{
					internalDictionary.TryRemove(message.OldIdentifier, out _);
				}
				else
				{
					// Kept under another key than the old identifier, or not kept here.
					var pair = internalDictionary.ToArray().FirstOrDefault(p => ReferenceEquals(p.Value, entity));
					if (pair.Key == null)
					{
						return;
					}

					internalDictionary.TryRemove(pair.Key, out _);
				}

				internalDictionary[message.NewIdentifier] = entity;
			}
		}
	}
}
