using System.Windows.Input;
using ManagedInterfaces;
using MediaManager.Data;
using MediaManager.DeviceConfig;
using MediaManager.TabFileBrowser;
using MediaManager.TabMae;
using MediaManager.TabMusic;
using MediaManager.TabPlaylists;

namespace MediaManager.ViewModel
{
    /// <summary>
    /// Root of the module's view models: the data, the device configuration and editor, the tabs,
    /// the mini player and the progress shown while devices load.
    /// </summary>
    public class MainVm : BindableObject
    {
        private bool isInitialized;

        internal MainVm(MoData data)
        {
            ProgressVm = new ProgressVm();
            DeviceConfigVm = new DeviceConfigVm();
            DeviceEditorVm = new DeviceEditorVm();
            DataVm = new DataVm(data, DeviceConfigVm);

            MusicTabVm = new MusicTabVm(DataVm, DeviceConfigVm);
            MaeTabVm = new MaeTabVm(DataVm, DeviceConfigVm);
            FileBrowserTabVm = new FileBrowserTabVm(DataVm, DeviceConfigVm);
            PlaylistsTabVm = new PlaylistsTabVm(DataVm, DeviceConfigVm);
            MiniPlayerVm = new MiniPlayerVm(DataVm, DeviceConfigVm);
        }

        public DataVm DataVm { get; }

        public DeviceConfigVm DeviceConfigVm { get; }

        public DeviceEditorVm DeviceEditorVm { get; }

        public MusicTabVm MusicTabVm { get; }

        public MaeTabVm MaeTabVm { get; }

        public FileBrowserTabVm FileBrowserTabVm { get; }

        public PlaylistsTabVm PlaylistsTabVm { get; }

        public MiniPlayerVm MiniPlayerVm { get; }

        public ProgressVm ProgressVm { get; }

        /// <summary>
        /// Scans the given devices for changed files.
        /// </summary>
        public ICommand ScanDeviceCommand { get; set; }

        /// <summary>
        /// Scans the given devices again from scratch.
        /// </summary>
        public ICommand FullScanDeviceCommand { get; set; }

        /// <summary>
        /// Set once the devices start loading. The tabs build their views at that moment, so the
        /// files loaded afterwards flow into them.
        /// </summary>
        public bool IsInitialized
        {
            get { return isInitialized; }
            set
            {
                if (isInitialized || !value)
                    return;

                isInitialized = true;
                MusicTabVm.Initialize();
                MaeTabVm.Initialize();
                FileBrowserTabVm.Initialize();
                PlaylistsTabVm.Initialize();
                MiniPlayerVm.Initialize();
                Notify(nameof(IsInitialized));
            }
        }
    }
}
