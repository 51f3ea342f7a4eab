using System;
using System.Xml.Serialization;
using MediaManager.Utils;

namespace MediaManager.Model
{
    /// <summary>
    /// Recording details of a file recorded from a radio station or stream.
    /// </summary>
    public class AutoripInfo : MediaFileInfo
    {
        private FingerprintCutInfo fpCutInfo;

        public string StreamUid { get; set; }

        public string StationName { get; set; }

        public int BeginFading { get; set; }

        public int EndFading { get; set; }

        /// <summary>
        /// Milliseconds missing at the start of the track.
        /// </summary>
        public int UiBeginMissingMillisec { get; set; }

        /// <summary>
        /// Milliseconds missing at the end of the track.
        /// </summary>
        public int UiEndMissingMillisec { get; set; }

        public ECutQuality CutQuality { get; set; }

        public bool IsLongStream { get; set; }

        public bool IsJingle { get; set; }

        /// <summary>
        /// Start of the recording in Unix time; 0 when unknown.
        /// </summary>
        public long RecStartTimeUnix { get; set; }

        /// <summary>
        /// End of the recording in Unix time; 0 when unknown.
        /// </summary>
        public long RecEndTimeUnix { get; set; }

        [XmlIgnore]
        public DateTime RecStartTime
        {
            get => UnixTimeUtils.UnixTimeToDateTime(RecStartTimeUnix);
            set => RecStartTimeUnix = value.DateTimeToUnixTime();
        }

        [XmlIgnore]
        public DateTime RecEndTime
        {
            get => UnixTimeUtils.UnixTimeToDateTime(RecEndTimeUnix);
            set => RecEndTimeUnix = value.DateTimeToUnixTime();
        }

        /// <summary>
        /// The contained info belongs to the same media file.
        /// </summary>
        protected override void OnMediaFileChanged()
        {
            if (fpCutInfo != null && MediaFile != null && fpCutInfo.MediaFile != MediaFile)
            {
                fpCutInfo.MediaFile = MediaFile;
            }
        }

        /// <summary>
        /// Fingerprint cut details of the recording; a new, empty one until one is set.
        /// </summary>
        [XmlIgnore]
        public FingerprintCutInfo FpCutInfo
        {
            get => fpCutInfo ?? (FpCutInfo = new FingerprintCutInfo());
            set
            {
                fpCutInfo = value;
                if (value != null && MediaFile != null && value.MediaFile != MediaFile)
                {
                    value.MediaFile = MediaFile;
                }
            }
        }
    }
}
