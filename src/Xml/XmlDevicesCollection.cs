using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
using MediaManager.Model;

namespace MediaManager.Xml
{
    /// <summary>
    /// Serialized form of the configured devices, kept in devices.xml in the module's data folder.
    /// The previous version wrote the same format, so its file is read with this class too.
    /// </summary>
    [XmlRoot("Devices")]
    public class XmlDevicesCollection
    {
        [XmlElement("Device")]
        public List<XmlDevice> Devices { get; set; } = new List<XmlDevice>();
    }

    /// <summary>
    /// One configured device: its identity, its base folders and naming rules, and its further
    /// input folders. Paths of portable devices are relative to the device root.
    /// </summary>
    public class XmlDevice
    {
        [XmlAttribute]
        public string DeviceId { get; set; }

        [XmlAttribute]
        public string DeviceName { get; set; }

        [XmlAttribute]
        public DeviceTypes Type { get; set; }

        [XmlAttribute]
        [DefaultValue(true)]
        public bool IsEnabled { get; set; } = true;

        /// <summary>
        /// False when the user hid the device from the tabs.
        /// </summary>
        [XmlAttribute]
        [DefaultValue(true)]
        public bool IsVisible { get; set; } = true;

        [XmlAttribute]
        public string MbsId { get; set; }

        public string MusicBaseFolder { get; set; }

        public string MoviesBaseFolder { get; set; }

        public string MusicSimpleRuleName { get; set; }

        public string MoviesSimpleRuleName { get; set; }

        /// <summary>
        /// When false, the advanced rules (one per media type) are used instead of the simple rule.
        /// </summary>
        [DefaultValue(true)]
        public bool HasSimpleCfgAudio { get; set; } = true;

        [DefaultValue(true)]
        public bool HasSimpleCfgVideo { get; set; } = true;

        [DefaultValue(false)]
        public bool ReapplyRulesWhenTagsChanged { get; set; }

        [DefaultValue(false)]
        public bool ReapplyRulesWhenFilesChanged { get; set; }

        [DefaultValue(false)]
        public bool IsExpert { get; set; }

        public string ExtraSettings { get; set; }

        [XmlElement("AdvancedRule")]
        public List<XmlAdvancedRule> AdvancedRules { get; set; } = new List<XmlAdvancedRule>();

        [XmlElement("OtherInputFolder")]
        public List<XmlInputFolder> OtherInputFolders { get; set; } = new List<XmlInputFolder>();

        public override string ToString()
        {
            return $"{DeviceName} ({DeviceId}, {Type})";
        }
    }

    /// <summary>
    /// Output folder and naming rule of one media type.
    /// </summary>
    public class XmlAdvancedRule
    {
        [XmlAttribute]
        public MediaTypes MediaType { get; set; }

        [XmlAttribute]
        public string Path { get; set; }

        [XmlAttribute]
        public string Rule { get; set; }
    }

    /// <summary>
    /// A further folder that is scanned for media files.
    /// </summary>
    public class XmlInputFolder
    {
        [XmlAttribute]
        public string Path { get; set; }

        [XmlAttribute]
        [DefaultValue(RootDirectory.Types.All)]
        public RootDirectory.Types Type { get; set; } = RootDirectory.Types.All;
    }
}
