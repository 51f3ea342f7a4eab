using System.Threading.Tasks;
using MediaManager.Model;
using MediaManager.Progress;

namespace MediaManager.Scanning
{
    /// <summary>
    /// An interface for an object that scan one media device.
    /// </summary>
    interface IDeviceScanner
    {
        Device Device { get; }

        /// <summary>
        /// Files not found again during the scan are expected to be removed when this is true.
        /// </summary>
        bool RemoveOldFiles { get; }

        ProgressItem Progress { get; }
        /// <summary>
        /// Clears the progress so that the scanner can be run again.
        /// </summary>
        void ResetProgress();

        /// <summary>
        /// Scan the device for media files.
        /// </summary>
        Task ScanAsync();
    }
}
