using System;

namespace MediaManager.EF
{
	/// <summary>
	/// Thrown by MoDb.SaveChanges when pending inserts were not valid. They were left out; the
	/// other changes of that save are written.
	/// </summary>
	public class DbEntityValidationException : Exception
	{
		public DbEntityValidationException(string message)
			: base(message)
		{
		}
	}
}
