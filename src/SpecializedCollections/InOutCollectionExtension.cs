/*
 * Coalesces reset requests for each collection and schedules list refreshes on the UI dispatcher.
 * ResetAndUpdate bumps a per-collection revision, waits 20 ms, and continues only if no newer
 * request came in. It then runs Cancel and Reset on the thread pool and queues
 * UpdateObservableList on the dispatcher. A background thread started by the static constructor
 * runs, every 10 ms, whatever action actionToRun holds and clears the field.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using BelsaTra.Utils;

namespace MediaManager.SpecializedCollections
{
	public static class InOutCollectionExtension
	{
		private static readonly ConcurrentDictionary<IInOutCollection, int> resetCollections =
			new ConcurrentDictionary<IInOutCollection, int>();

		private static Action actionToRun;

		static InOutCollectionExtension()
		{
			new Thread(OnLongRunning) { IsBackground = true, Name = "ResetAndUpdate", Priority = ThreadPriority.AboveNormal }.Start();
		}

		private static void OnLongRunning()
		{
			while (true)
			{
				var action = actionToRun;
				actionToRun = null;
				try
				{
					action?.Invoke();
				}
				catch (Exception e)
				{
					MoManager.Logger.Error("Error during ResetAndUpdate", e);
				}
				Thread.Sleep(10);
			}
		}

		/// <summary>
		/// The method is async void, so callers cannot await it; failures of the reset work are
		/// caught and logged here.
		/// </summary>
		public static async void ResetAndUpdate(this IInOutCollection collection)
		{
			if (collection == null)
			{
				return;
			}
			// For example, three calls within 20 ms get revisions 0, 1 and 2; only the third still
			// finds its revision current and runs, and the first two log that they were skipped.
			int revision = resetCollections.AddOrUpdate(collection, 0, (_, old) => old + 1);
			await Task.Delay(20);
			if (resetCollections.TryGetValue(collection, out int actual) && revision == actual)
			{
				// Removing the entry makes the next request start again at revision 0.
				resetCollections.TryRemove(collection, out _);
				LogTemp(collection, "ResetAndUpdate");
				try
				{
					await Task.Run(() =>
					{
						using (new ScopedTraceMediaManager($"Cancel: {collection}"))
						{
							collection.Cancel();
						}
						using (new ScopedTraceMediaManager($"Reset: {collection}"))
						{
							collection.Reset();
						}
						using (new ScopedTraceMediaManager($"SafeUpdateObservableList: {collection}"))
						{
							collection.SafeUpdateObservableList();
						}
					});
				}
				catch (Exception e)
				{
					MoManager.Logger.Error("Error during collection reset", e);
				}
			}
			else
			{
				LogTemp(collection, $"ResetAndUpdate skipped");
			}
		}

		/// <summary>
		/// The dispatcher may run updates of several collections at the same time on different
		/// threads, so the counter is changed with Interlocked.
		/// </summary>
		private static int updatingObservableLists;
		/// <summary>
		/// True while at least one queued UpdateObservableList is running on the dispatcher.
		/// </summary>
		public static bool IsUpdatingObservableLists => updatingObservableLists > 0;

		public static void SafeUpdateObservableList(this IInOutCollection collection)
		{
			UIDispatcher.BeginInvokeIfNecessary_NoLog(() =>
			{
				using (new ScopedTraceMediaManager($"UpdateObservableList: {collection}"))
				{
					Interlocked.Increment(ref updatingObservableLists);
					try
					{
						collection.UpdateObservableList();
					}
					finally
					{
						Interlocked.Decrement(ref updatingObservableLists);
					}
				}
			});
		}

		public static void LogTemp(this IInOutCollection collection, string message)
		{
			LogHelper.Logger.Info($"{message}: {collection}");
		}
	}
}
