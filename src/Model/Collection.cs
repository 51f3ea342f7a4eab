using System;
using System.Xml.Serialization;
using MediaManager.Utils;

namespace MediaManager.Model
{
    /// <summary>
    /// The files of one device. The store keeps the device id; the device object itself is set
    /// when the devices are loaded.
    /// </summary>
    public class Collection : EntityBase
    {
        private Device device;
        private string deviceId;

        [XmlIgnore]
        public Device Device
        {
            get => device;
            set
            {
                device = value;
                if (value != null)
                {
                    DeviceId = value.Id;
                }
            }
        }

        public string DeviceId
        {
            get => deviceId;
            set
            {
                deviceId = value;
                UpdateIdentifier();
            }
        }

        /// <summary>
        /// When the device was last scanned (UTC).
        /// </summary>
        public DateTime ScanTime { get; set; }

        [XmlIgnore]
        public string Name => Device?.Name ?? DeviceId;

        protected override object ComputeIdentifier()
        {
            return IdentifierUtils.GetIdentifier(DeviceId);
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
