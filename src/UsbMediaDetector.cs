/*
 * Detects removable storage and keeps one shared list of it up to date: device-change
 * notifications and other callers only set a request flag, and a background thread polls that flag
 * once a second and runs a refresh. A refresh queries WMI for USB disk volumes on the polling
 * thread, then switches to the UI dispatcher to add MTP media devices and merge the result into
 * the observable collection. The isRefreshing flag blocks a new refresh until that dispatched step
 * finishes, and isInitialized opens AwaitInitialization after the first one. A second background
 * thread rechecks whether local-collection devices are online every three seconds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MediaDevices;
using System.Collections.ObjectModel;
using GalaSoft.MvvmLight.Messaging;
using System.Management;
using MediaManager.IO;
using MediaManager.Model;
using System.Threading;
using MediaManager.ViewModel;
using System.Threading.Tasks;
using ManagedInterfaces;
using BelsaTra.Utils;

namespace MediaManager
{
    public class UsbMediaDetector : IMediaDetector
    {
        #region Ctor and static

        /// <summary>
        /// The singleton is built the first time the class is touched, and that construction starts
        /// both worker threads.
        /// </summary>
        public static UsbMediaDetector Instance { get; } = new UsbMediaDetector();

        private UsbMediaDetector()
        {
            // Both threads are background threads, so their endless loops do not keep the process
            // alive on exit.
            new Thread(OnRunning) { Name = "UsbMediaDetector", IsBackground = true}.Start();
            new Thread(OnCheckingNetworkFolders) { Name = "CheckingNetworkFolders", IsBackground = true }.Start();
        }

        #endregion


        /// <summary>
        /// Set by Refresh from any thread and cleared by the polling loop just before it starts a
        /// refresh.
        /// </summary>
        private bool isRefreshRequested;
        /// <summary>
        /// Set on the polling thread and cleared only at the end of the delegate dispatched to the
        /// UI thread, so it spans both halves of a refresh.
        /// </summary>
        private bool isRefreshing;
        private bool isInitialized;

        /// <summary>
        /// Entries are added or updated by SetDevices but never removed from it in this class.
        /// </summary>
        private readonly ObservableCollection<RemovabeDeviceInfo> allRemovableDevices = new ObservableCollection<RemovabeDeviceInfo>();

        public ObservableCollection<RemovabeDeviceInfo> AllRemovableDevices => allRemovableDevices;
 
        #region IMediaDetector implementation

        public void deviceChanged(IntPtr wParam, IntPtr lParam)
        {
            // DBT_DEVICEARRIVAL or DBT_DEVICEREMOVECOMPLETE
            // https://docs.microsoft.com/en-us/windows/desktop/Devio/device-event-messages#dbt_deviceremovecomplete
            bool isRefreshNeeded = ((int)wParam == 0x8000 || (int)wParam == 0x8004);
            // Refresh is requested for every notification; the computed flag only picks the
            // wording of the log line.
            LogHelper.Logger.Info($"Device Changed: wParam = {wParam}, lParam = {lParam}. {(isRefreshNeeded ? "Refresh Devices" : "No Refresh")}");
            Refresh();
        }

        public void addListener(IMediaDetectorListener listener)
        {
            // no need
        }

        public void removeListener(IMediaDetectorListener listener)
        {
            // no need
        }

        #endregion

        /// <summary>
        /// Only raises the flag, so several calls close together are coalesced: three device events
        /// within one second lead to a single OnRefresh on the next poll.
        /// </summary>
        public void Refresh()
        {
            isRefreshRequested = true;
        }

        /// <summary>
        /// Waits one second between checks and skips a pending request while a refresh is still
        /// running, so refreshes never overlap.
        /// </summary>
        private void OnRunning()
        {
            while (true)
            {
                Thread.Sleep(1000);

                if (isRefreshing)
                {
                    continue;
                }

                if (!isRefreshRequested)
                {
                    continue;
                }

                // The flag is cleared before refreshing, so a request that arrives during
                // OnRefresh is kept and triggers one more refresh afterwards.
                isRefreshRequested = false;

                OnRefresh();
            }
            // ReSharper disable once FunctionNeverReturns
        }

        private void OnRefresh()
        {
            isRefreshing = true;

            List<RemovabeDeviceInfo> removableDevices = new List<RemovabeDeviceInfo>();

            try
            {
                // If any WMI step throws, the catch below logs it and the refresh goes on with
                // whatever devices were already collected.
                using (ManagementObjectSearcher ms = new ManagementObjectSearcher("Select * from Win32_Diskdrive"))
                {
                    // Only disk drives whose InterfaceType is exactly "USB" are kept; the chain
                    // below walks partition, logical disk, directory and volume associations to
                    // reach each volume.
                    foreach (ManagementObject o in ms.Get().OfType<ManagementObject>().Where(o => o.GetPropertyValue("InterfaceType").ToString() == "USB").ToList())
                    {
                        string model = o.GetPropertyValue("Model") as string;

                        foreach (ManagementObject path in o.GetRelated("Win32_DiskPartition").OfType<ManagementObject>()
                            .SelectMany(p => p.GetRelated("Win32_LogicalDisk").OfType<ManagementObject>())
                            .SelectMany(p => p.GetRelated("Win32_DIRECTORY").OfType<ManagementObject>())
                            .SelectMany(p => p.GetRelated("Win32_Volume").OfType<ManagementObject>()).ToList())
                        {
                            // The drive letter has trailing ':' and '\' characters removed, e.g.
                            // "E:" becomes "E", which is the form the MTP check below compares
                            // against; Convert.ToInt64 turns a null capacity or free space into 0.
                            RemovabeDeviceInfo rd = new RemovabeDeviceInfo(path.GetPropertyValue("DeviceID") as string,
                                RemovableDeviceTypes.Usb,
                                (path.GetPropertyValue("DriveLetter") as string)?.TrimEnd(":\\".ToCharArray()),
                                model,
                                Convert.ToInt64(path.GetPropertyValue("Capacity")),
                                Convert.ToInt64(path.GetPropertyValue("FreeSpace")));

                            removableDevices.Add(rd);
                        }
                    }
                }
            }
            catch (Exception x)
            {
                LogHelper.Error("UsbMediaDetector.Refresh", x);
            }

            UIDispatcher.BeginInvokeIfNecessary(() =>
            {
                try
                {
                    // MTP devices are enumerated and connected inside the dispatched delegate, on
                    // the UI thread.
                    foreach (MediaDevice mediaDevice in GetMediaDevices())
                    {
                        try
                        {
                            mediaDevice.Connect();
                            string driveLetter = mediaDevice.FriendlyName.Trim(":\\".ToCharArray());
                            // A media device whose trimmed friendly name equals a USB drive letter
                            // is already listed from WMI and is skipped to avoid a duplicate.
                            if (removableDevices.Any(d=>d.DriveLetter == driveLetter))
                            {
                                continue;
                            }

                            var drives = mediaDevice.GetDrives();
                            var drive = drives?.FirstOrDefault();
                            // Devices reporting no drives are skipped, but when Connect or
                            // GetDrives throws, the exception is logged and the device is still
                            // added below.
                            if (drive == null)
                            {
                                continue;
                            }
                        }
                        catch (Exception x)
                        {
                            LogHelper.Info($"UsbMediaDetector.OnRefresh: Cannot get the drives for device '{mediaDevice.DeviceId}'", x);
                        }

                        removableDevices.Add(new RemovabeDeviceInfo(mediaDevice));
                    }
                }
                catch (Exception x)
                {
                    LogHelper.Error("UsbMediaDetector.Refresh - BeginInvokeIfNecessary", x);
                }

                // The merge and both flag changes happen on the UI thread, where the observable
                // collection is modified.
                SetDevices(removableDevices);

                isRefreshing = false;
                isInitialized = true;
            });
        }

        /// <summary>
        /// Merges a fresh scan into the shared collection: existing entries get the matching new
        /// entry, or null when none matches by Equals, through Update; new entries are appended;
        /// and a message carrying this detector is sent only when something changed.
        /// </summary>
        private void SetDevices(List<RemovabeDeviceInfo> usbDevices)
        {
            bool isChanged = false;

            foreach (RemovabeDeviceInfo deviceInfo in allRemovableDevices)
            {
                var newDeviceInfo = usbDevices.FirstOrDefault(d => Equals(d, deviceInfo));

                isChanged |= deviceInfo.Update(newDeviceInfo);
            }

            foreach (RemovabeDeviceInfo removeDeviceInfo in usbDevices)
            {
                if (!allRemovableDevices.Contains(removeDeviceInfo))
                {
                    allRemovableDevices.Add(removeDeviceInfo);
                    isChanged = true;
                }
            }

            // IsConfigured is recalculated for every entry on each call by matching its DeviceId
            // against the Id of the device manager's devices, and this does not affect the change
            // message.
            allRemovableDevices.ToList().ForEach(d => d.IsConfigured = MoManager.Instance.DeviceManager.AllDevices.Any(d1 => d.DeviceId == d1.Id));

            if (isChanged)
            {
                Messenger.Default.Send(this);
            }
        }

        /// <summary>
        /// Any exception from enumerating media devices yields an empty list, so the refresh
        /// continues with the USB volumes alone.
        /// </summary>
        private IEnumerable<MediaDevice> GetMediaDevices()
        {
            try
            {
                return MediaDevice.GetDevices();
            }
            catch (Exception)
            {
                return new List<MediaDevice>();
            }
        }


        /// <summary>
        /// Awaits the initialization of UsbMediaDetector
        /// </summary>
        /// <returns></returns>
        public async Task AwaitInitialization()
        {
            // isInitialized is set only when a refresh completes, so this task finishes only after
            // Refresh has been called at least once and that refresh has run.
            while (!isInitialized)
            {
                await Task.Delay(100);
            }
        }


        /// <summary>
        /// Periodically trying to check the status of network folders.
        /// If some network folder comes back - it is marked as online
        /// </summary>
        private void OnCheckingNetworkFolders()
        {
            // Every three seconds, only devices whose IO is LocalDeviceIO are rechecked; the list
            // is copied with ToList before the loop runs.
            while (true)
            {
                Thread.Sleep(3000);

                // Here we support local collections only. Supporting network will be added later.
                // There are issues with UNC shared drives. More info: 
                // https://social.msdn.microsoft.com/Forums/en-US/ca4e9e6b-03cf-4bf6-8a5e-998b29e3de39/c-ping-to-a-network-path-fails-ie-pingsomenetworkcomputer-or-pinguncpath-will-not-work?forum=netfxnetcom
                // https://github.com/dotnet/corefx/issues/21067
                // https://stackoverflow.com/questions/20808943/does-net-support-pinging-a-windows-unc-path-e-g-server-share
                // https://blogs.msdn.microsoft.com/kaevans/2006/09/15/pinging-a-unc-host-in-net/
                foreach (DeviceVm deviceVm in MoManager.Instance.DeviceManager.Vm.AllDevices.Where(d=>d.Device.IO is LocalDeviceIO).ToList())
                {
                    deviceVm.RefreshIsOnline();
                }
            }

            // ReSharper disable once FunctionNeverReturns
        }
    }

    #region Listener

    /// <summary>
    /// Both handlers are empty; the detector ignores listeners and publishes its changes through
    /// the messenger instead.
    /// </summary>
    class UsbMediaDetectorListener : IMediaDetectorListener
    {
        #region IMediaDetectorListener Members

        public void onMediaInserted(string driveLetter, string volumeName)
        {
            // somebody has inserted a disk into drive: {driveLetter} 
            // in fact you can do here whatever you want...
        }

        public void onMediaRemoved(string driveLetter)
        {
            // somebody is removing disk from drive: {driveLetter}
            // in fact you can do here whatever you want...               
        }

        #endregion
    }

    #endregion
}
