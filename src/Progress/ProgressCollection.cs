using System.Collections.Generic;
using System.Linq;
using MediaManager.Progress.Statistics;

namespace MediaManager.Progress
{
	/// <summary>
	/// A progress made of child items. Its value is the weighted mean of the children's values.
	/// Starting a child starts the collection; a stop or pause of the collection reaches every
	/// child.
	/// </summary>
	public class ProgressCollection : ProgressItem
	{
		private readonly List<ProgressItem> items = new List<ProgressItem>();

		internal ProgressItem[] Items
		{
			get
			{
				lock (items)
				{
					return items.ToArray();
				}
			}
		}

		public override double Value
		{
			get
			{
				if (IsFinished)
				{
					return 1;
				}

				var children = Items;
				var weights = GetWeights(children);
				var totalWeight = weights.Sum();
				if (totalWeight <= 0)
				{
					return IsDone ? 1 : 0;
				}

				return children.Select((c, i) => c.Value * weights[i]).Sum() / totalWeight;
			}
		}

		/// <summary>
		/// A collection that is not finished itself is done when it has items and all are done.
		/// </summary>
		internal override bool IsDone
		{
			get
			{
				var children = Items;
				return IsFinished || (children.Length > 0 && children.All(c => c.IsDone));
			}
		}

		/// <summary>
		/// Called when an item finished. When that makes the started collection done, the time it
		/// took is recorded for its dynamic weight and its own collection is told.
		/// </summary>
		internal void OnChildDone()
		{
			if (!IsFinished && IsStarted && IsDone)
			{
				RecordDuration();
				Parent?.OnChildDone();
			}
		}

		/// <summary>
		/// Adds the item as a child and returns it.
		/// </summary>
		public T Add<T>(T item) where T : ProgressItem
		{
			item.Parent = this;
			lock (items)
			{
				items.Add(item);
			}

			return item;
		}

		/// <summary>
		/// Children with a fixed weight keep it. Children with a dynamic weight share the sum of
		/// their default weights in proportion to their recorded durations, once every one of them
		/// has a recorded duration; until then each uses its default weight. For example, "Load"
		/// (default 0.75) and "Scan" (default 0.25) that took 2 s and 6 s last time weigh 0.25 and
		/// 0.75.
		/// </summary>
		private static double[] GetWeights(ProgressItem[] children)
		{
			var weights = children.Select(c => c.Weight).ToArray();
			var dynamicIndexes = Enumerable.Range(0, children.Length).Where(i => children[i].DynamicWeightKey != null).ToArray();
			if (dynamicIndexes.Length == 0)
			{
				return weights;
			}

			var durations = dynamicIndexes.Select(i => ProgressStatistics.GetDuration(children[i].DynamicWeightKey)).ToArray();
			var totalDuration = durations.Sum(d => d?.TotalSeconds ?? 0);
			if (durations.Any(d => d == null) || totalDuration <= 0)
			{
				return weights;
			}

			var totalDefaultWeight = dynamicIndexes.Sum(i => children[i].DefaultWeight);
			for (var n = 0; n < dynamicIndexes.Length; n++)
			{
				weights[dynamicIndexes[n]] = durations[n].Value.TotalSeconds / totalDuration * totalDefaultWeight;
			}

			return weights;
		}
	}
}
