using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Xml.Linq;

namespace MediaManager.EF
{
	/// <summary>
	/// One set of the store. Adds, removes and updates are kept as pending changes of the context
	/// and written to the set's file by MoDb.SaveChanges. Entities are matched by their Id.
	/// </summary>
	public class DbSet<T> : DbSimpleQuery<T>, IDbSet where T : class
	{
		private const string NextIdAttribute = "NextId";
		private readonly List<T> toAdd = new List<T>();
		private readonly List<T> toRemove = new List<T>();
		private readonly List<T> toUpdate = new List<T>();

		internal DbSet(string name)
			: base(name)
		{
		}

		/// <summary>
		/// When set, inserted entities keep the Id they have instead of getting the next free one;
		/// an Id below 1 or one that is already taken is then a validation error, and that entity
		/// is left out of the save.
		/// </summary>
		public bool InhibitAutoIncrement { get; set; }

		public bool HasChanges
		{
			get
			{
				lock (toAdd)
				{
					return toAdd.Count > 0 || toRemove.Count > 0 || toUpdate.Count > 0;
				}
			}
		}

		public void AddRange(IEnumerable<T> entities)
		{
			lock (toAdd)
			{
				toAdd.AddRange(entities);
			}
		}

		/// <summary>
		/// An entity that is pending to be added in this context is only taken out of the adds.
		/// </summary>
		public void RemoveRange(IEnumerable<T> entities)
		{
			lock (toAdd)
			{
				var entitiesSet = new HashSet<T>(entities, ReferenceComparer.Instance);
				var pendingAdds = new HashSet<T>(toAdd.Where(entitiesSet.Contains), ReferenceComparer.Instance);

				toAdd.RemoveAll(pendingAdds.Contains);
				toRemove.AddRange(entitiesSet.Where(e => !pendingAdds.Contains(e)));
			}
		}

		public void UpdateRange(IEnumerable<T> entities)
		{
			lock (toAdd)
			{
				toUpdate.AddRange(entities);
			}
		}

		/// <summary>
		/// Applies the pending changes to the records of the set's file and returns the new
		/// document, or null when the set has no changes. Inserts that are not valid are left out
		/// and described in <paramref name="validationErrors"/> and added to
		/// <paramref name="invalidEntities"/>. Nothing is written and no entity is changed here.
		/// Call with MoDb.FileLock held.
		/// </summary>
		PendingSave IDbSet.PrepareSave(List<string> validationErrors, List<object> invalidEntities)
		{
			List<T> adds, removes, updates;
			lock (toAdd)
			{
				if (toAdd.Count == 0 && toRemove.Count == 0 && toUpdate.Count == 0)
				{
					return null;
				}

				adds = Distinct(toAdd);
				removes = Distinct(toRemove);
				updates = Distinct(toUpdate).Except(adds).ToList();
			}

			var document = ReadDocument();
			var records = document.Root.Elements(ItemElement).ToList();
			var recordsById = new Dictionary<int, XElement>();
			records.ForEach(r => recordsById[GetId(r)] = r);

			// Removes first, so an Id freed here can be taken again by an insert of the same save.
			var removedIds = removes.Select(GetId).Where(id => id > 0).ToList();
			foreach (var id in removedIds)
			{
				if (recordsById.TryGetValue(id, out var record))
				{
					record.Remove();
					recordsById.Remove(id);
				}
			}

			// A record that is not stored (any more) is not updated.
			foreach (var entity in updates)
			{
				if (recordsById.TryGetValue(GetId(entity), out var record))
				{
					var newRecord = ToRecord(entity);
					record.ReplaceWith(newRecord);
					recordsById[GetId(entity)] = newRecord;
				}
			}

			// Ids are not given twice, also not those of removed records: NextId keeps the next one.
			var nextId = Math.Max((int?)document.Root.Attribute(NextIdAttribute) ?? 1, recordsById.Keys.DefaultIfEmpty(0).Max() + 1);
			var savedAdds = new List<T>();
			var newIds = new List<int>();
			foreach (var entity in adds)
			{
				var id = GetId(entity);
				if (InhibitAutoIncrement)
				{
					if (id < 1)
					{
						validationErrors.Add($"{Name}: the Id {id} of an inserted entity is not valid.");
						invalidEntities.Add(entity);
						continue;
					}

					if (recordsById.ContainsKey(id))
					{
						validationErrors.Add($"{Name}: the Id {id} of an inserted entity is already taken.");
						invalidEntities.Add(entity);
						continue;
					}
				}
				else
				{
					id = nextId++;
				}

				var record = ToRecord(entity);
				record.SetElementValue(nameof(Model.EntityBase.Id), id);
				document.Root.Add(record);
				recordsById[id] = record;
				savedAdds.Add(entity);
				newIds.Add(id);
			}

			document.Root.SetAttributeValue(NextIdAttribute, Math.Max(nextId, recordsById.Keys.DefaultIfEmpty(0).Max() + 1));

			// Whitespace between the records and between their values is left out, so the file is
			// indented anew when it is written.
			document.Root.Nodes().OfType<XText>().Remove();
			document.Root.Elements(ItemElement).Nodes().OfType<XText>().Remove();

			return new PendingSave(FilePath, document, () =>
			{
				for (var i = 0; i < savedAdds.Count; i++)
				{
					SetId(savedAdds[i], newIds[i]);
				}

				lock (toAdd)
				{
					toAdd.Clear();
					toRemove.Clear();
					toUpdate.Clear();
				}

				OnSaved(savedAdds, removedIds);
			});
		}

		void IDbSet.DiscardChanges()
		{
			lock (toAdd)
			{
				toAdd.Clear();
				toRemove.Clear();
				toUpdate.Clear();
			}
		}

		private static List<T> Distinct(IEnumerable<T> entities)
		{
			return entities.Distinct(ReferenceComparer.Instance).ToList();
		}

		private class ReferenceComparer : IEqualityComparer<T>
		{
			public static readonly ReferenceComparer Instance = new ReferenceComparer();

			public bool Equals(T x, T y) => ReferenceEquals(x, y);

			public int GetHashCode(T obj) => RuntimeHelpers.GetHashCode(obj);
		}
	}
}
