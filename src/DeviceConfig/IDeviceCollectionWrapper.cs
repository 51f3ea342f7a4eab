using System.Collections;
using MediaManager.ViewModel;

namespace MediaManager.DeviceConfig
{
    /// <summary>
    /// A wrapper around any input collection of media files.
    /// If the device is null, the collection is always visible.
    /// Otherwise it's only visible, if the device is not hidden.
    /// </summary>
    public interface IDeviceCollectionWrapper
    {
        DeviceVm Device { get; }
        IList ObservableList { get; }
        /// <summary>
        /// Releases the wrapper from its source collection.
        /// </summary>
        void Detach();
    }
}
