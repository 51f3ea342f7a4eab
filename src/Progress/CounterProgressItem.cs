using System;
using System.Threading;

namespace MediaManager.Progress
{
	/// <summary>
	/// A step of a known number of units; its value is the share of units counted so far.
	/// </summary>
	public class CounterProgressItem : ProgressItem
	{
		private int count;

		public CounterProgressItem(int maxValue)
		{
			MaxValue = maxValue;
		}

		public int MaxValue { get; set; }

		public int Count => count;

		public override double Value
		{
			get
			{
				if (IsFinished)
				{
					return 1;
				}

				if (MaxValue <= 0)
				{
					return 0;
				}

				return Math.Min(1, (double)count / MaxValue);
			}
		}

		/// <summary>
		/// Counts <paramref name="units"/> more units done; the first call starts the item. Safe to
		/// call from several threads.
		/// </summary>
		public void Increment(int units = 1)
		{
			Start();
			Interlocked.Add(ref count, units);
		}
	}
}
