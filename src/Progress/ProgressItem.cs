using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using ManagedInterfaces;
using MediaManager.Progress.Statistics;

namespace MediaManager.Progress
{
	/// <summary>
	/// One step of a longer operation. Its value is 0 until it is finished and 1 afterwards;
	/// subclasses report the values in between. A stop requested on the item or on any collection
	/// above it is seen by CheckStopOrPaused.
	/// </summary>
	public class ProgressItem : IMoProgressItem
	{
		private readonly object syncRoot = new object();
		private readonly Stopwatch stopwatch = new Stopwatch();
		private CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();
		private CancellationTokenSource linkedTokenSource;
		private ProgressCollection linkedParent;
		private CancellationTokenSource linkedOwnSource;

		/// <summary>
		/// The relative share of this item within its collection. Default 1.
		/// </summary>
		public double Weight { get; set; } = 1;

		/// <summary>
		/// The key under which the duration of this step is recorded, so that later runs can weigh
		/// it by how long it took. Null for a fixed weight.
		/// </summary>
		public string DynamicWeightKey { get; private set; }

		/// <summary>
		/// The weight used while no duration is recorded for DynamicWeightKey.
		/// </summary>
		public double DefaultWeight { get; private set; } = 1;

		public string MainText { get; set; }

		public string SecondaryText { get; set; }

		public ProgressCollection Parent { get; internal set; }

		public bool IsStarted { get; private set; }

		public bool IsFinished { get; private set; }

		/// <summary>
		/// The time between Start and Finish, or up to now while running.
		/// </summary>
		public TimeSpan Elapsed => stopwatch.Elapsed;

		/// <summary>
		/// The fraction done, from 0 to 1.
		/// </summary>
		public virtual double Value => IsFinished ? 1 : 0;

		/// <summary>
		/// Replacing the source leaves a stop requested on the old one behind.
		/// </summary>
		public CancellationTokenSource CancellationTokenSource
		{
			get { return cancellationTokenSource; }
			set { cancellationTokenSource = value ?? new CancellationTokenSource(); }
		}

		/// <summary>
		/// Cancelled when a stop is requested on this item or on a collection above it.
		/// </summary>
		public CancellationToken CancellationToken
		{
			get
			{
				var parent = Parent;
				var ownSource = cancellationTokenSource;
				if (parent == null)
				{
					return ownSource.Token;
				}

				lock (syncRoot)
				{
					if (linkedTokenSource == null || linkedParent != parent || linkedOwnSource != ownSource)
					{
						linkedTokenSource?.Dispose();
						linkedTokenSource = CancellationTokenSource.CreateLinkedTokenSource(ownSource.Token, parent.CancellationToken);
						linkedParent = parent;
						linkedOwnSource = ownSource;
					}

					return linkedTokenSource.Token;
				}
			}
		}

		/// <summary>
		/// Whether the user may skip the rest of this step.
		/// </summary>
		public bool CanSkip { get; set; }

		/// <summary>
		/// Set by Skip; the worker checks it and leaves out the remaining work.
		/// </summary>
		public bool IsSkipRequested { get; private set; }

		/// <summary>
		/// Uses the recorded duration of the step named <paramref name="key"/> as weight; until one
		/// is recorded, <paramref name="defaultWeight"/> is used. The duration is recorded when the
		/// item finishes without a stop.
		/// </summary>
		public void SetDynamicWeight(string key, double defaultWeight)
		{
			DynamicWeightKey = key;
			DefaultWeight = defaultWeight;
			Weight = defaultWeight;
		}

		public virtual void Start()
		{
			if (IsStarted)
			{
				return;
			}

			IsStarted = true;
			stopwatch.Start();
			Parent?.Start();
		}

		/// <summary>
		/// When the item was started, the time it took is recorded for its dynamic weight.
		/// </summary>
		public virtual void Finish()
		{
			if (IsFinished)
			{
				return;
			}

			var wasStarted = IsStarted;
			IsStarted = true;
			IsFinished = true;
			stopwatch.Stop();

			if (wasStarted)
			{
				RecordDuration();
			}

			Parent?.OnChildDone();
		}

		/// <summary>
		/// True when finished; a collection is also done when all its items are.
		/// </summary>
		internal virtual bool IsDone => IsFinished;

		/// <summary>
		/// Records the time taken so far under DynamicWeightKey, unless a stop was requested.
		/// </summary>
		protected void RecordDuration()
		{
			if (DynamicWeightKey != null && !CancellationToken.IsCancellationRequested)
			{
				ProgressStatistics.Record(DynamicWeightKey, Elapsed);
			}
		}

		public void Skip()
		{
			if (CanSkip)
			{
				IsSkipRequested = true;
			}
		}

		/// <summary>
		/// Throws OperationCanceledException when a stop was requested.
		/// </summary>
		public void CheckStopOrPaused()
		{
			CancellationToken.ThrowIfCancellationRequested();
		}

		/// <summary>
		/// As CheckStopOrPaused, for callers that await it.
		/// </summary>
		public Task CheckStopOrPausedAsync()
		{
			CheckStopOrPaused();
			return Task.CompletedTask;
		}
	}
}
