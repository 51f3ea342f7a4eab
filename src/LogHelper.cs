using System;
using log4net;

namespace MediaManager
{
	/// <summary>
	/// The module's log. Where it is written to is decided by the log4net configuration of the
	/// program that loads the module.
	/// </summary>
	public static class LogHelper
	{
		public static ILog Logger { get; } = LogManager.GetLogger("MediaManager");

		public static void Info(string message, Exception exception = null)
		{
			Logger.Info(message, exception);
		}

		public static void Warn(string message, Exception exception = null)
		{
			Logger.Warn(message, exception);
		}

		public static void Error(string message, Exception exception = null)
		{
			Logger.Error(message, exception);
		}
	}
}
