/*
 * Checks that awaiting a SynchronizationContextRemover resumes the async method with no current
 * context, while the caller's context is back once the wait returns.
 */
using System.Threading;
using System.Threading.Tasks;
using MediaManager.Utils;
using Xunit;

namespace MediaManager.Tests.Utils
{
	public class SynchronizationContextRemoverTests
	{
		[Fact]
		public void AwaitContinuesWithoutTheContextAndRestoresIt()
		{
			var context = new SynchronizationContext();
			SynchronizationContext.SetSynchronizationContext(context);
			try
			{
				SynchronizationContext inside = context;
				async Task AwaitRemover()
				{
					await new SynchronizationContextRemover();
					inside = SynchronizationContext.Current;
				}
				AwaitRemover().Wait();
				Assert.Null(inside);
				Assert.Same(context, SynchronizationContext.Current);
			}
			finally
			{
				// Cleared so later tests on this thread do not inherit the context.
				SynchronizationContext.SetSynchronizationContext(null);
			}
		}
	}
}
