// Stand-in for the maker's UI dispatcher helper: runs actions on the synchronization context captured on first use, or at once when there is none.
using System;
using System.Diagnostics;
using System.Threading;

namespace BelsaTra.Utils
{
    /// <summary>
    /// Hands actions to the UI thread. The UI context is the SynchronizationContext current when
    /// the class is first used (the host touches it on its UI thread); without one, actions run at
    /// once on the calling thread. Errors of queued actions are traced.
    /// </summary>
    public static class UIDispatcher
    {
        private static readonly SynchronizationContext context;
        private static readonly int uiThreadId;

        /// <summary>
        /// Runs on the thread that first uses the class.
        /// </summary>
        static UIDispatcher()
        {
            context = SynchronizationContext.Current;
            uiThreadId = Thread.CurrentThread.ManagedThreadId;
        }

        private static bool IsOnUIThread => context == null || Thread.CurrentThread.ManagedThreadId == uiThreadId;

        /// <summary>
        /// Queues the action on the UI thread.
        /// </summary>
        public static void BeginInvoke(Action action)
        {
            if (context == null)
            {
                action();
                return;
            }
            Post(action, true);
        }

        /// <summary>
        /// Runs the action at once when already on the UI thread, otherwise queues it there.
        /// </summary>
        public static void BeginInvokeIfNecessary(Action action)
        {
            if (IsOnUIThread)
            {
                action();
                return;
            }
            Post(action, true);
        }

        /// <summary>
        /// Like BeginInvokeIfNecessary, for frequent calls: queuing is not written to the debug
        /// output.
        /// </summary>
        public static void BeginInvokeIfNecessary_NoLog(Action action)
        {
            if (IsOnUIThread)
            {
                action();
                return;
            }
            Post(action, false);
        }

        private static void Post(Action action, bool log)
        {
            if (log)
            {
                Debug.WriteLine($"UIDispatcher: queued {action.Method.Name}");
            }
            context.Post(_ =>
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    Trace.TraceError($"UIDispatcher: {e}");
                }
            }, null);
        }
    }
}
