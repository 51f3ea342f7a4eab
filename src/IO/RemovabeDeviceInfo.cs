using MediaDevices;

namespace MediaManager.IO
{
    /// <summary>
    /// A removable drive or portable device found on this machine. Two infos are equal when they
    /// have the same device id, so a device found again updates its earlier entry.
    /// </summary>
    public class RemovabeDeviceInfo
    {
        public RemovabeDeviceInfo(string deviceId, RemovableDeviceTypes type, string driveLetter, string modelName, long capacity, long freeSpace)
        {
            DeviceId = deviceId;
            Type = type;
            DriveLetter = driveLetter;
            ModelName = modelName;
            Capacity = capacity;
            FreeSpace = freeSpace;
        }

        public RemovabeDeviceInfo(MediaDevice wpdDevice)
        {
            DeviceId = wpdDevice.DeviceId;
            Type = RemovableDeviceTypes.Wpd;
            ModelName = string.IsNullOrEmpty(wpdDevice.FriendlyName) ? wpdDevice.Model : wpdDevice.FriendlyName;
            WpdDevice = wpdDevice;
        }

        public string DeviceId { get; }

        public RemovableDeviceTypes Type { get; }

        /// <summary>
        /// The drive letter without colon, e.g. "E"; null for portable devices.
        /// </summary>
        public string DriveLetter { get; private set; }

        public string ModelName { get; private set; }

        public long Capacity { get; private set; }

        public long FreeSpace { get; private set; }

        public MediaDevice WpdDevice { get; private set; }

        /// <summary>
        /// Set when the device was not found by the last refresh.
        /// </summary>
        public bool IsOffline { get; private set; }

        /// <summary>
        /// True when a configured device has this device id.
        /// </summary>
        public bool IsConfigured { get; set; }

        /// <summary>
        /// Takes the values of the same device found again, or marks the device offline when it
        /// was not found (null). Returns true when anything changed.
        /// </summary>
        public bool Update(RemovabeDeviceInfo newInfo)
        {
            if (newInfo == null)
            {
                if (IsOffline)
                    return false;

                IsOffline = true;
                return true;
            }

            bool changed = IsOffline || DriveLetter != newInfo.DriveLetter || ModelName != newInfo.ModelName ||
                           Capacity != newInfo.Capacity || FreeSpace != newInfo.FreeSpace || WpdDevice != newInfo.WpdDevice;

            IsOffline = false;
            DriveLetter = newInfo.DriveLetter;
            ModelName = newInfo.ModelName;
            Capacity = newInfo.Capacity;
            FreeSpace = newInfo.FreeSpace;
            WpdDevice = newInfo.WpdDevice;

            return changed;
        }

        public override bool Equals(object obj)
        {
            return obj is RemovabeDeviceInfo other && string.Equals(DeviceId, other.DeviceId, System.StringComparison.OrdinalIgnoreCase);
        }

        public override int GetHashCode()
        {
            return DeviceId?.ToUpperInvariant().GetHashCode() ?? 0;
        }

        public override string ToString()
        {
            return DriveLetter == null ? $"{ModelName}" : $"{ModelName} ({DriveLetter}:)";
        }
    }
}
