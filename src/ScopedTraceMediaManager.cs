using System;
using System.Diagnostics;

namespace MediaManager
{
	/// <summary>
	/// Writes to the module's debug log when a block starts and, on Dispose, how long it took:
	/// <c>using (new ScopedTraceMediaManager("AddTracks")) { ... }</c>.
	/// </summary>
	public sealed class ScopedTraceMediaManager : IDisposable
	{
		private readonly string text;
		private readonly Stopwatch stopwatch = Stopwatch.StartNew();

		public ScopedTraceMediaManager(string text)
		{
			this.text = text;
			LogHelper.Logger.Debug($"{text}: started");
		}

		public void Dispose()
		{
			stopwatch.Stop();
			LogHelper.Logger.Debug($"{text}: finished after {stopwatch.ElapsedMilliseconds} ms");
		}
	}
}
