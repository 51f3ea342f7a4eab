using TormeraItems;

using MediaManager.ViewModel;

namespace MediaManager.ItemDisplay
{
	/// <summary>
	/// An item of the module's lists that supplies its own display data, built from its files.
	/// </summary>
	public interface ICustomItemDisplayDataProvider : IItemDisplayDataProvider, IFilesProvider
	{
	}
}
