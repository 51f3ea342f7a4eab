namespace MediaManager.Progress
{
	public static class ProgressItemExtension
	{
		/// <summary>
		/// Gives the item a weight learnt from how long the step named <paramref name="key"/> took
		/// the last time (see ProgressCollection), and returns the item for chaining.
		/// </summary>
		public static T AssignDynamicWeight<T>(this T item, string key, double defaultWeight = 1) where T : ProgressItem
		{
			item.SetDynamicWeight(key, defaultWeight);
			return item;
		}
	}
}
