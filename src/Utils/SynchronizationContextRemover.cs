/*
 * An awaitable that makes the rest of an async method run without a SynchronizationContext. If the
 * current context is already null, IsCompleted is true and execution simply continues. Otherwise
 * OnCompleted clears the context, runs the continuation synchronously on the same thread, and
 * restores the previous context afterwards, even on exceptions. GetAwaiter returns the struct
 * itself so it can be awaited directly.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading;

namespace MediaManager.Utils
{
    public struct SynchronizationContextRemover : INotifyCompletion
    {
        public bool IsCompleted
        {
            get { return SynchronizationContext.Current == null; }
        }

        public void OnCompleted(Action continuation)
        {
            var prevContext = SynchronizationContext.Current;
            try
            {
                SynchronizationContext.SetSynchronizationContext(null);
                continuation();
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(prevContext);
            }
        }

        public SynchronizationContextRemover GetAwaiter()
        {
            return this;
        }

        public void GetResult()
        {
        }
    }
}
