using ManagedConfig;
using ManagedInterfaces;

namespace MediaManager.ViewModel
{
	/// <summary>
	/// View options of a tab. The values live in the module's config, so they outlast the view
	/// model; each tab decides which of its views counts as the details view.
	/// </summary>
	public abstract class ViewOptionsBaseVm : BindableObject
	{
		protected readonly MediaManagerConfig config = MediaManagerConfig.Instance;

		/// <summary>
		/// True while the tab shows its details list; the device wrappers are dropped then.
		/// </summary>
		public abstract bool IsDetailsView { get; set; }
	}
}
