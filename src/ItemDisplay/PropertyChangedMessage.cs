using GalaSoft.MvvmLight.Messaging;

namespace MediaManager.ItemDisplay
{
	/// <summary>
	/// Sent through the default messenger when properties of a display item changed, so views
	/// showing the same file elsewhere can follow (for example its play state).
	/// </summary>
	public class PropertyChangedMessage : MessageBase
	{
		public PropertyChangedMessage(object sender, params string[] propertyNames)
			: base(sender)
		{
			this.PropertyNames = propertyNames;
		}

		public string[] PropertyNames { get; }
	}
}
