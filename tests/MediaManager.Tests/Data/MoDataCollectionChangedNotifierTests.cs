using System.Collections.Generic;
using System.Collections.Specialized;
using MediaManager.Data;
using MediaManager.Model;
using MediaManager.Tests.Config;
using Xunit;

namespace MediaManager.Tests.Data
{
	[Collection(DataFolderCollection.Name)]
	public class MoDataCollectionChangedNotifierTests : DataFolderTestBase
	{
		[Fact]
		public void ChangesInABlockAreReportedWhenTheOutermostBlockEnds()
		{
			var notifier = new MoDataCollectionChangedNotifier();
			var events = new List<NotifyCollectionChangedEventArgs>();
			notifier.CollectionChanged += (s, e) => events.Add(e);
			var added = new Collection { DeviceId = "a" };
			var addedAndRemoved = new Collection { DeviceId = "b" };
			var updated = new Collection { DeviceId = "c" };

			using (notifier.Start())
			{
				using (notifier.Start())
				{
					notifier.Add(added);
					notifier.Add(addedAndRemoved);
					notifier.Remove(addedAndRemoved);
					notifier.Update(updated);
					notifier.Update(added);
				}

				Assert.Empty(events);
				Assert.False(notifier.IsEmpty);
			}

			Assert.True(notifier.IsEmpty);
			Assert.Equal(2, events.Count);
			Assert.Equal(NotifyCollectionChangedAction.Add, events[0].Action);
			Assert.Equal(new object[] { added }, events[0].NewItems);
			Assert.Equal(NotifyCollectionChangedAction.Replace, events[1].Action);
			Assert.Equal(new object[] { updated }, events[1].NewItems);
		}

		[Fact]
		public void ChangesOutsideABlockAreReportedAtOnce()
		{
			var notifier = new MoDataCollectionChangedNotifier();
			var events = new List<NotifyCollectionChangedEventArgs>();
			notifier.CollectionChanged += (s, e) => events.Add(e);

			notifier.Remove(new Collection { DeviceId = "a" });

			Assert.Single(events);
			Assert.Equal(NotifyCollectionChangedAction.Remove, events[0].Action);
		}
	}
}
