/*
 * Scans a remote device after trying to bring its index up to date. If the index is stale, the
 * scanner requests a refresh, polls the device flag every 100 ms for up to 20 seconds, then runs
 * the base scan.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using MediaManager.API;
using MediaManager.Model;
using MediaManager.Mbs;

namespace MediaManager.Anywhere
{
    class AnywhereScanner : MbsDeviceScanner
    {
        public AnywhereScanner(AnywhereDevice device, MoManager moManager)
            : base(device, moManager)
        {
        }

        public AnywhereDevice Device { get { return base.Device as AnywhereDevice; } }

        protected override async Task OnScanAsync()
        {
            if (!Device.IsIndexUpToDate)
            {
                await AudialsApiHelper.RefreshIndexAsync(Device.MbsId);

                // wait max 20 sec, for refreshing the index
                var cts = new CancellationTokenSource(20000);
                // Only a SetIndexUpToDate call from outside this loop can end it early; on timeout
                // the base scan still runs.
                while (!Device.IsIndexUpToDate && !cts.IsCancellationRequested)
                    await Task.Delay(100);
            }

            await base.OnScanAsync();
        }
    }
}
