using ManagedConfig;

namespace MediaManager.Share
{
	/// <summary>
	/// The user's share: its id is the one kept in the module's configuration.
	/// </summary>
	public static class TormeraShare
	{
		public static string ShareId => MediaManagerConfig.Instance.ShareId;
	}
}
