// Stand-in for the maker's scoped trace: writes how long a block took to the trace output when it ends.
using System;
using System.Diagnostics;

namespace BelsaTra.Utils
{
    /// <summary>
    /// Use with "using": the block's name and duration are traced when it is left. Never throws.
    /// </summary>
    public sealed class ScopedTraceNETSafe : IDisposable
    {
        private readonly string name;
        private readonly Stopwatch stopwatch = Stopwatch.StartNew();

        public ScopedTraceNETSafe(string name)
        {
            this.name = name;
        }

        public void Dispose()
        {
            stopwatch.Stop();
            try
            {
                Trace.WriteLine($"{name}: {stopwatch.ElapsedMilliseconds} ms");
            }
            catch (Exception)
            {
            }
        }
    }
}
