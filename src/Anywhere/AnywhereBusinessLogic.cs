/*
 * Keeps the app's Anywhere devices in step with the remote collections on the usermedia server.
 * Also answers server push events that ask this PC for its track index or for a track's content.
 * RefreshCollections pulls the collection list and feeds RefreshDevices, which adds, updates or
 * removes devices and then sends stale ones to scanning. Initialize subscribes to the usermedia
 * event channels. A session change registers this PC as a serving client and triggers a refresh.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AudialsComponents;
using AudialsComponents.AudialsEvents;
using AudialsComponents.AudialsServerAPI;
using AudialsComponents.AudialsSessions;
using jData;
using jData.events;
using jData.events.List;
using jData.media;
using jData.usermedia.collections;
using MediaManager.API;
using MediaManager.Mbs;
using MediaManager.Model;
using MediaManager.Utils;
using MediaManager.ViewModel;
using BelsaTra.Utils;

namespace MediaManager.Anywhere
{
    public class AnywhereBusinessLogic
    {
        private readonly MoManager moManager;
        private readonly EventsManager eventsManager = new EventsManager("usermedia");
        private bool initialized;
        /// <summary>
        /// Replaced wholesale by RefreshCollections and edited in place by push events.
        /// RemoteCollections exposes this live list, not a copy.
        /// </summary>
        private List<RemoteCollection> remoteCollections = new List<RemoteCollection>();

        public AnywhereBusinessLogic(MoManager moManager)
        {
            this.moManager = moManager;
        }

        public List<RemoteCollection> RemoteCollections
        {
            get
            {
                return remoteCollections;
            }
        }

        /// <summary>	
        /// Initialize after setting the initial session.
        /// </summary>
        public void Initialize()
        {
            // This guard means the listeners are registered only once, even if Initialize is
            // called again.
            if (initialized)
                return;

            initialized = true;


            eventsManager.AddMessageListener("default", OnMessageEventHandler);
            AudialsEventsFacade.Instance.AddMessageListener("usermedia", null, OnSimpleMessageEventHandler);
        }

        public async System.Threading.Tasks.Task RefreshCollections()
        {
            // A missing reply, or one without data, clears the list instead of keeping the
            // previous one. RefreshDevices then removes every known Anywhere device.
            var result = await MediaCollectionAPI.GetCollections().RequestAsync() as RemoteCollectionsResultSet;
            if (result == null || result.data == null)
            {
                remoteCollections = new List<RemoteCollection>();
            }
            else
            {
                remoteCollections = result.data;
                LogHelper.Logger.Info("Remote Collections: \n" + string.Join("\n", remoteCollections.Select(c => string.Format("{0} ({1}) - {2}", c.name, c.indexState, c.deviceID))));
                // Stores the resource and revision of this snapshot in the events manager.
                eventsManager.SetRevision(result.resource, result.revision);
            }

            // Runs in both branches so the devices always follow the latest collection list.
            RefreshDevices();
        }

        /// <summary>
        /// Reconciles known Anywhere devices with the AnywhereCollection entries by device id.
        /// Unmatched devices are removed locally. Matched ones take the collection's name, online
        /// state and index state. Unmatched collections become new devices unless they belong to
        /// this PC. Devices that are enabled, online and not up to date are collected, then scanned
        /// after the lock is released.
        /// </summary>
        void RefreshDevices()
        {
            var enabledDevicesToScan = new List<AnywhereDevice>();
            lock (this)
            {
                var anywhereCollections = remoteCollections.OfType<AnywhereCollection>().ToList();
                var knownAnywhereDevices = moManager.DeviceManager.Vm.AllDevices.Where(d => d.Type == DeviceTypes.Anywhere).ToList();
                // Example: with known devices A and B and a collection only for B, device A is
                // removed locally.
                var remainingDevices = knownAnywhereDevices.Select(d => d.Device).ToArray().Where(d => !anywhereCollections.Any(c => c.deviceID == d.MbsId)).ToArray();
                moManager.DeviceManager.RemoveDevicesLocally(remainingDevices);

                foreach (var anywhereCollection in anywhereCollections)
                {
                    DeviceVm deviceVm = knownAnywhereDevices.FirstOrDefault(d => d.Device.MbsId == anywhereCollection.deviceID);
                    if (deviceVm != null)
                    {
                        var anywhereDevice = deviceVm.Device as AnywhereDevice;
                        if (anywhereDevice != null)
                        {
                            deviceVm.Device.Name = anywhereCollection.name;
                            anywhereDevice.SetIsOnline(anywhereCollection.deviceState == DeviceStates.online);
                            anywhereDevice.SetIndexUpToDate(anywhereCollection.indexState == IndexStates.uptodate);

                            // Only enabled, online devices with a stale index are rescanned.
                            if (anywhereDevice.IsEnabled && anywhereDevice.IsOnline && !anywhereDevice.IsIndexUpToDate)
                                enabledDevicesToScan.Add(anywhereDevice);

                            deviceVm.RefreshIsOnline();
                            deviceVm.NotifyAll();
                            // Skips the add step below. A known device whose Device is not an
                            // AnywhereDevice falls through and is added again.
                            continue;
                        }
                    }

                    // The PC's own collection is never added as an Anywhere device.
                    if (anywhereCollection.deviceID != moManager.DeviceManager.PcDevice?.MbsId)
                    {
                        moManager.DeviceManager.AddDevice(new AnywhereDevice(anywhereCollection), false);
                    }
                }
            }

            moManager.MainVm.DeviceConfigVm.NotifyAll();
            // Runs outside the lock with the devices gathered above. An empty array is passed when
            // none qualify.
            moManager.LoadAndScanDevices(enabledDevicesToScan.ToArray());
        }

        public async System.Threading.Tasks.Task<bool> RemoveDeviceAsync(Device device)
        {
            var api = MediaCollectionAPI.RemoveDevice(device);
            await api.RequestAsync();
            // True when the remove request completed without an Error.
            return api.Error == null;
        }

        public void SetIndexState(Device device, DeviceIndexState deviceIndexState)
        {
            UserMediaAPI.setIndexState(device.MbsId, deviceIndexState);
        }

        /// <summary>
        /// Applies Replace, Delete and Insert events to the cached list by itemID. It then reloads
        /// the full list from the server, which replaces the cached list with the server's
        /// snapshot.
        /// </summary>
        async void OnMessageEventHandler(AudialsAPIEventBase audialsEvent)
        {
            if (audialsEvent is ReplaceItems)
            {
                var list = ((ReplaceItems)audialsEvent).data.OfType<RemoteCollection>();
                // Every entry with a matching itemID is removed before the new ones are appended,
                // so ids are not duplicated by a replace.
                HashSet<int> idsToReplace = new HashSet<int>(list.Select(c => c.itemID));
                remoteCollections.RemoveAll(c => idsToReplace.Contains(c.itemID));
                remoteCollections.AddRange(list);
            }
            else if (audialsEvent is DeleteItems)
            {
                DeleteItems del = (DeleteItems)audialsEvent;
                remoteCollections.RemoveAll(c => del.target.Contains(c.itemID));
            }
            else if (audialsEvent is InsertItems)
            {
                InsertItems insertItems = (InsertItems)audialsEvent;
                remoteCollections.AddRange(insertItems.data.OfType<RemoteCollection>());
            }
            await RefreshCollections();
        }

        void OnSimpleMessageEventHandler(AudialsAPIEventBase audialsEvent)
        {
            var getLocalTracks = audialsEvent as jData.events.GetAllLocalTracks;

            if (getLocalTracks != null)
            {
                // Only enabled devices are considered, matched by exact MbsId.
                var device = moManager.DeviceManager.EnabledDevices.FirstOrDefault(d => d.MbsId == getLocalTracks.deviceId);
                if (device != null)
                {
                    var onDemandUploader = moManager.MbsOperations.GetOrCreateIndexUploader(device) as OnDemandIndexUploader;
                    // Nothing happens when the device's uploader is not an OnDemandIndexUploader.
                    onDemandUploader?.UploadNow();
                }
            }
            else
            {
                var offerLocalTrackContent = audialsEvent as jData.events.usermedia.filetransfer.OfferLocalTrackContent;
                if (offerLocalTrackContent != null)
                {
                    // The event's deviceId is matched as a case-insensitive suffix of the device
                    // MbsId. The exact match is checked on the file further down.
                    var device = moManager.DeviceManager.EnabledDevices.FirstOrDefault(d => d.MbsId?.EndsWith(offerLocalTrackContent.deviceId, StringComparison.OrdinalIgnoreCase) == true);
                    int fileId;

                    // Handling ends after logging if no device matched or if trackId is not
                    // numeric.
                    if (device == null || !int.TryParse(offerLocalTrackContent.trackId, out fileId))
                    {
                        LogHelper.Logger.Error("ANYWHERE cannot find file for trackId='" + offerLocalTrackContent.trackId + "' on device='" + device?.Name + "'");
                        return;
                    }

                    var file = moManager.Data.GetFiles(device.Collection).FirstOrDefault(f => f.Id == fileId);

                    // The offer is rejected unless the file is in that device's collection and its
                    // device MbsId equals the event's deviceId exactly.
                    if (file == null || file.Device.MbsId != offerLocalTrackContent.deviceId)
                    {
                        LogHelper.Logger.Error($"ANYWHERE Cannot upload file because '{fileId}' was not found or the device id does not match");
                        return;
                    }

                    // A local transfer serves the file from the built-in HTTP server. Both
                    // availability reports go out only if that server started.
                    if (offerLocalTrackContent.localTransfer)
                    {
                        if (AnywhereHTTPServer.Instance.Start(offerLocalTrackContent.trackId, file.Path))
                        {
                            UsermediaFileTransferAPI.reportLocalServerAvailability(UsermediaFileTransferAPI.LocalServerState.serverAvailable, offerLocalTrackContent.deviceId, offerLocalTrackContent.transferId, offerLocalTrackContent.trackId, string.Empty);
                            UsermediaFileTransferAPI.reportLocalServerAvailability(UsermediaFileTransferAPI.LocalServerState.trackDownloadOffered, offerLocalTrackContent.deviceId, offerLocalTrackContent.transferId, offerLocalTrackContent.trackId, string.Empty);
                        }
                    }
                    else
                    {
                        // Otherwise the file is pushed to the named transfer server on the thread
                        // pool. The task is discarded, so failures appear only in UploadFile's
                        // log.
                        var _ = System.Threading.Tasks.Task.Run(() =>UsermediaFileTransferAPI.UploadFile(offerLocalTrackContent.transferServer, offerLocalTrackContent.transferId, file, $"{device.Name}-{file.Id} ({file.PathInfo.Name})"));
                    }
                }
            }
        }

        public async void OnAudialsSessionChanged(bool accountChanged)
        {
            // Signed-in accounts go through full registration on the UI dispatcher. Anonymous
            // sessions only refresh the collection list.
            if (AudialsSession.Instance.CurrentAccount.IsAnonymous == false)
            {
				UIDispatcher.BeginInvokeIfNecessary(async () =>
				{
					await OnSessionChangedAsync(accountChanged);
				});
			}
            else
            {
                await RefreshCollections();
            }
        }

        async System.Threading.Tasks.Task OnSessionChangedAsync(bool accountChanged)
        {
            // Without a PC device, nothing is registered or refreshed.
            var pcDevice = moManager.DeviceManager.PcDevice;
            if (pcDevice == null) return;

            // Waits until local data has finished loading before announcing this PC as a serving
            // client.
            await moManager.Data.WaitForLoadAsync();

            SessionAPI.setServingClientCapability(true, pcDevice.MbsId, Environment.MachineName ?? "", AnywhereHTTPServer.Instance.LocalHTTPServer);

            if (accountChanged)
            {
                // After an account switch, the PC's index is marked uploadOnlyUpdated on the
                // server.
                SetIndexState(pcDevice, DeviceIndexState.uploadOnlyUpdated);
            }

            await RefreshCollections();
        }
    }
}
