using System.Xml.Serialization;
using AudialsComponents;

namespace MediaManager.Model
{
    /// <summary>
    /// How a recording was converted into the file.
    /// </summary>
    public class ConvertInfo : MediaFileInfo
    {
        private ConvertQualityInfo convertQuality;

        /// <summary>
        /// Capture and quality figures of the conversion.
        /// </summary>
        public class ConvertQualityInfo : MediaFileInfo
        {
            public bool IsAutomatic { get; set; }

            public bool IsHalveSizeUsed { get; set; }

            public int EstimatedDropped { get; set; }

            public int Corrected { get; set; }

            public int Delivered { get; set; }

            public ERecordingMethod RecordingMethod { get; set; }

            public int CaptureErrorPass1 { get; set; }

            public int CaptureErrorPass2 { get; set; }

            public int CaptureErrorPass3 { get; set; }

            public int CaptureErrorPass4 { get; set; }
        }

        public string ProfileName { get; set; }

        public int ConversionQualityPercent { get; set; }

        public EConversionResults ConversionResult { get; set; }

        /// <summary>
        /// The file was written into the folder of its source instead of the output folder.
        /// </summary>
        public bool IsInplaceConversion { get; set; }

        public string SourcePath { get; set; }

        public bool OriginalFileHasVideo { get; set; }

        public bool OriginalFilesIsProtected { get; set; }

        /// <summary>
        /// The contained info belongs to the same media file.
        /// </summary>
        protected override void OnMediaFileChanged()
        {
            if (convertQuality != null && MediaFile != null && convertQuality.MediaFile != MediaFile)
            {
                convertQuality.MediaFile = MediaFile;
            }
        }

        /// <summary>
        /// Quality figures of the conversion; a new, empty one until one is set.
        /// </summary>
        [XmlIgnore]
        public ConvertQualityInfo ConvertQuality
        {
            get => convertQuality ?? (ConvertQuality = new ConvertQualityInfo());
            set
            {
                convertQuality = value;
                if (value != null && MediaFile != null && value.MediaFile != MediaFile)
                {
                    value.MediaFile = MediaFile;
                }
            }
        }
    }
}
