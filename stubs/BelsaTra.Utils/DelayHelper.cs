// Stand-in for the maker's delay helper: runs an action once after a delay, on the caller's synchronization context when it has one.
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace BelsaTra.Utils
{
    public static class DelayHelper
    {
        /// <summary>
        /// Runs the action after the given milliseconds, without blocking the caller. It runs on
        /// the caller's SynchronizationContext (the UI thread when called there), otherwise on the
        /// thread pool; errors are traced.
        /// </summary>
        public static void Delay(int milliseconds, Action action)
        {
            var context = SynchronizationContext.Current;
            Task.Delay(Math.Max(0, milliseconds)).ContinueWith(_ =>
            {
                if (context != null)
                {
                    context.Post(__ => Run(action), null);
                }
                else
                {
                    Run(action);
                }
            }, TaskScheduler.Default);
        }

        private static void Run(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Trace.TraceError($"DelayHelper: {e}");
            }
        }
    }
}
