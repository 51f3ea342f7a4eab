namespace MediaManager.Progress
{
	/// <summary>
	/// A step whose amount of work is not known. While it runs its value grows with the time
	/// elapsed and approaches 1 without reaching it: half after 10 seconds, two thirds after 20.
	/// </summary>
	public class AutoIncrementProgressItem : ProgressItem
	{
		private const double HalfTimeSeconds = 10;

		public AutoIncrementProgressItem()
		{
		}

		public AutoIncrementProgressItem(string mainText, double weight)
		{
			MainText = mainText;
			Weight = weight;
		}

		public override double Value
		{
			get
			{
				if (IsFinished)
				{
					return 1;
				}

				if (!IsStarted)
				{
					return 0;
				}

				var seconds = Elapsed.TotalSeconds;
				return seconds / (seconds + HalfTimeSeconds);
			}
		}
	}
}
