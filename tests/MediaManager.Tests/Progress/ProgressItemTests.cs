using System;
using System.Threading;
using System.Threading.Tasks;
using MediaManager.Progress;
using MediaManager.Progress.Statistics;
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
			Assert.Equal(0.375, progress.Value, 6);

			counter.Finish();
			saving.Start();
			Assert.InRange(progress.Value, 0.75, 1);

			saving.Finish();
			Assert.Equal(1, progress.Value);
		}

		[Fact]
		public void DynamicWeightsFollowTheRecordedDurations()
		{
			ProgressStatistics.Record("Load", TimeSpan.FromSeconds(2));
			ProgressStatistics.Record("Scan", TimeSpan.FromSeconds(6));

			var progress = new ProgressCollection();
			var load = progress.Add(new ProgressItem().AssignDynamicWeight("Load", 0.75));
			progress.Add(new ProgressItem().AssignDynamicWeight("Scan", 0.25));

			// Finished without being started: no duration is recorded.
			load.Finish();

			Assert.Equal(0.25, progress.Value, 6);
		}

		[Fact]
		public void DefaultWeightsAreUsedUntilEveryDurationIsKnown()
		{
			ProgressStatistics.Record("Load", TimeSpan.FromSeconds(2));

			var progress = new ProgressCollection();
			var load = progress.Add(new ProgressItem().AssignDynamicWeight("Load", 0.75));
			progress.Add(new ProgressItem().AssignDynamicWeight("Scan", 0.25));

			load.Start();
			load.Finish();

			Assert.Equal(0.75, progress.Value, 6);
			Assert.NotNull(ProgressStatistics.GetDuration("Load"));
		}

		[Fact]
		public void StopOfTheCollectionReachesItsItems()
		{
			var progress = new ProgressCollection { CancellationTokenSource = new CancellationTokenSource() };
			var item = progress.Add(new CounterProgressItem(10));

			item.CheckStopOrPaused();
			progress.CancellationTokenSource.Cancel();

			Assert.True(item.CancellationToken.IsCancellationRequested);
			Assert.Throws<OperationCanceledException>(() => item.CheckStopOrPaused());
		}

		[Fact]
		public void PauseHoldsTheWorkerUntilResumed()
		{
			var progress = new ProgressCollection();
			var item = progress.Add(new ProgressItem());
			progress.Pause();

			var check = item.CheckStopOrPausedAsync();
			Assert.False(check.Wait(300));

			progress.Resume();
			Assert.True(check.Wait(2000));
		}

		[Fact]
		public void SkipIsOnlyRequestedWhenAllowed()
		{
			var item = new CounterProgressItem(3);
			item.Skip();
			Assert.False(item.IsSkipRequested);

			item.CanSkip = true;
			item.Skip();
			Assert.True(item.IsSkipRequested);
		}
	}
}
