using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MediaManager.Anywhere;
using MediaManager.IO;
using MediaManager.Mbs;
using MediaManager.Model;
using MediaManager.Progress;

namespace MediaManager.Scanning
{
    /// <summary>
    /// Keeps one scanner for each device and runs the scans: devices with local storage get a
    /// DeviceScanner, devices served by the server get an MbsDeviceScanner (an AnywhereScanner for
    /// the other computers of the account).
    /// </summary>
    internal class ScanningManager
    {
        private readonly MoManager moManager;
        private readonly Dictionary<Device, IDeviceScanner> scanners = new Dictionary<Device, IDeviceScanner>();

        /// <summary>
        /// Scans run one at a time, so a scanner is never used by two scans at once.
        /// </summary>
        private readonly SemaphoreSlim scanLock = new SemaphoreSlim(1, 1);

        public ScanningManager(MoManager moManager)
        {
            this.moManager = moManager;
        }

        /// <summary>
        /// The scanner of the device, created on first use; null for no device.
        /// </summary>
        public IDeviceScanner GetDeviceScanner(Device device)
        {
            if (device == null)
            {
                return null;
            }

            lock (scanners)
            {
                if (!scanners.TryGetValue(device, out var scanner))
                {
                    scanner = scanners[device] = CreateDeviceScanner(device);
                }

                return scanner;
            }
        }

        private IDeviceScanner CreateDeviceScanner(Device device)
        {
            if (device is AnywhereDevice anywhereDevice)
            {
                return new AnywhereScanner(anywhereDevice, moManager);
            }

            // Devices without storage of their own keep their file list on the server.
            if (device.IO is NullDeviceIO)
            {
                return new MbsDeviceScanner(device, moManager);
            }

            return new DeviceScanner(device, moManager);
        }

        /// <summary>
        /// Scans the devices in the background and shows the progress. Devices whose files are not
        /// loaded yet are loaded first, which scans them too. With scanAllFiles every file is read
        /// again; otherwise only new and changed files are.
        /// </summary>
        public async void ScanDevices(IEnumerable<Device> devices, bool scanAllFiles)
        {
            var allDevices = devices?.Where(d => d != null).Distinct().ToArray() ?? new Device[0];

            var devicesToLoad = allDevices.Where(d => d.Collection == null).ToArray();
            if (devicesToLoad.Length > 0)
            {
                moManager.LoadAndScanDevices(devicesToLoad);
            }

            var devicesToScan = allDevices.Except(devicesToLoad).ToArray();
            if (devicesToScan.Length == 0)
            {
                return;
            }

            var progress = new ProgressCollection { MainText = "Scanning collections" };

            try
            {
                moManager.MainVm.ProgressVm.CurrentProgress = progress;
                await Task.Run(() => ScanDevicesCoreAsync(devicesToScan, false, scanAllFiles, progress));
            }
            catch (OperationCanceledException)
            {
                MoManager.Logger.Info("Scanning was canceled by the user");
            }
            catch (Exception ex)
            {
                MoManager.Logger.Error("Scanning devices has thrown an error", ex);
            }
            finally
            {
                if (moManager.MainVm.ProgressVm.CurrentProgress == progress)
                {
                    moManager.MainVm.ProgressVm.CurrentProgress = null;
                }
            }
        }

        /// <summary>
        /// Scans the devices one after the other, each with its own part of the progress. Devices
        /// that are offline are left out, so their files are not taken as removed. fullMode tells
        /// that the devices hold no files yet, so every found file is new; scanAllFiles reads every
        /// file again.
        /// </summary>
        public async Task ScanDevicesCoreAsync(Device[] devices, bool fullMode, bool scanAllFiles, ProgressCollection progress)
        {
            await scanLock.WaitAsync();
            try
            {
                await ScanDevicesLockedAsync(devices, fullMode, scanAllFiles, progress);
            }
            finally
            {
                scanLock.Release();
            }
        }

        private async Task ScanDevicesLockedAsync(Device[] devices, bool fullMode, bool scanAllFiles, ProgressCollection progress)
        {
            var jobs = new List<KeyValuePair<IDeviceScanner, Device>>();

            foreach (var device in devices.Where(d => d != null).Distinct())
            {
                if (!device.IsOnline)
                {
                    MoManager.Logger.Info($"Device '{device.Name}' is not scanned because it is offline");
                    continue;
                }

                var scanner = GetDeviceScanner(device);
                if (scanner is DeviceScanner deviceScanner)
                {
                    deviceScanner.ScanAllFiles = fullMode || scanAllFiles;
                }

                scanner.ResetProgress();
                progress.Add(scanner.Progress);
                jobs.Add(new KeyValuePair<IDeviceScanner, Device>(scanner, device));
            }

            progress.Start();
            try
            {
                foreach (var job in jobs)
                {
                    progress.CheckStopOrPaused();

                    try
                    {
                        await job.Key.ScanAsync();
                    }
                    catch (OperationCanceledException)
                    {
                        throw;
                    }
                    catch (Exception ex)
                    {
                        // One failing device does not keep the others from being scanned.
                        MoManager.Logger.Error($"Scanning device '{job.Value.Name}' has thrown an error", ex);
                    }
                }
            }
            finally
            {
                progress.Finish();
            }
        }
    }
}
