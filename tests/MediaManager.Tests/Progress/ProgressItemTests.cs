/*
 * Checks that a progress collection weights its items' values into one value, and that cancelling
 * the collection's token source also stops the items it holds.
 */
using System;
using System.Threading;
using MediaManager.Progress;
using MediaManager.Tests.Config;
using Xunit;

namespace MediaManager.Tests.Progress
{
	[Collection(DataFolderCollection.Name)]
	public class ProgressItemTests : DataFolderTestBase
	{
		[Fact]
		public void CollectionValueIsTheWeightedMeanOfItsItems()
		{
			var progress = new ProgressCollection();
			var counter = progress.Add(new CounterProgressItem(4) { Weight = 3 });
			var saving = progress.Add(new AutoIncrementProgressItem("Saving", 1));

			counter.Increment(2);
			// The counter stands at 2 of 4, so 0.5. With weights 3 and 1 and the saving item still
			// at 0, the value is (0.5·3 + 0·1) / 4 = 0.375.
			Assert.Equal(0.375, progress.Value, 6);

			counter.Finish();
			saving.Start();
			// With the counter done, the value is already (1·3 + s) / 4 ≥ 0.75, whatever the
			// started saving item adds.
			Assert.InRange(progress.Value, 0.75, 1);

			saving.Finish();
			Assert.Equal(1, progress.Value);
		}

		[Fact]
		public void StopOfTheCollectionReachesItsItems()
		{
			var progress = new ProgressCollection { CancellationTokenSource = new CancellationTokenSource() };
			var item = progress.Add(new CounterProgressItem(10));

			// Before the cancel, the check returns without throwing.
			item.CheckStopOrPaused();
			progress.CancellationTokenSource.Cancel();

			Assert.True(item.CancellationToken.IsCancellationRequested);
			Assert.Throws<OperationCanceledException>(() => item.CheckStopOrPaused());
		}
	}
}
