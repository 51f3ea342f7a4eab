// Stand-in for the host program's interface of the media organizer module: what the host calls on MoManager.Instance.
using System.Collections.Generic;
using MediaManager.Model;
using SearchMusic;
using TormeraComponents.MM;

namespace ManagedInterfaces
{
    public interface IMediaManager
    {
        IDeviceManager DeviceManager { get; }
        IMusicTabBusinessLogic MusicTabBusinessLogic { get; }
        IMaeTabBusinessLogic MaeTabBusinessLogic { get; }
        IFileBrowserTabBusinessLogic FileBrowserTabBusinessLogic { get; }
        IPlaylistsTabBusinessLogic PlaylistsTabBusinessLogic { get; }
        IMusicOrganizer MusicOrganizer { get; }
        IMediaDetector UsbMediaDetector { get; }

        /// <summary>
        /// Loads the devices and starts the module; called once by the host after creating it.
        /// </summary>
        void Initialize();

        /// <summary>
        /// Adds search results of the host's music search to the module's data.
        /// </summary>
        MediaFile[] AddSearchResults(IEnumerable<SearchResultData> searchResults, bool interpretAsAudio);
    }
}
