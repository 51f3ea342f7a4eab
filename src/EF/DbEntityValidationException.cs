using System;
using System.Collections.Generic;

namespace MediaManager.EF
{
	/// <summary>
	/// Thrown by MoDb.SaveChanges when pending inserts were not valid. They were left out; the
	/// other changes of that save are written.
	/// </summary>
	public class DbEntityValidationException : Exception
	{
		public DbEntityValidationException(string message, IReadOnlyList<object> entities)
			: base(message)
		{
			Entities = entities;
		}

		/// <summary>
		/// The inserted entities that were left out.
		/// </summary>
		public IReadOnlyList<object> Entities { get; }
	}
}
