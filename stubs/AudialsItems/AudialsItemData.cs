// Stand-in for the host program's description of a finished recording or download (only the fields the module copies).
using System;
using System.Collections.Generic;
using MediaManager;
using MediaManager.Model;
using TormeraComponents.VideoEditor;

namespace AudialsItems
{
    public class AudialsItemData
    {
        public string audialsID { get; set; }
        public MediaManager.SourceType sourceType { get; set; }
        public string sourceName { get; set; }
        public string sourceUrl { get; set; }
        public string browserTitle { get; set; }
        public string movieNameQuality { get; set; }
        public bool hasVideo { get; set; }
        public bool isJingle { get; set; }
        public bool isReviewed { get; set; }
        public bool isRippedFileFromHistory { get; set; }
        public bool TaggingRequired { get; set; }
        public int autoloadResultRating { get; set; }

        public ConverterData converterData { get; set; } = new ConverterData();
        public FileTagsData fileTagsData { get; set; } = new FileTagsData();
        public RippedFileData rippedFileData { get; set; } = new RippedFileData();
        public OriginalFileData originalFileData { get; set; } = new OriginalFileData();
        public SearchData searchData { get; set; } = new SearchData();
        public CaptureData captureData { get; set; } = new CaptureData();

        /// <summary>
        /// True for items recorded by one of the rippers.
        /// </summary>
        public bool isRippedItem()
        {
            return sourceType == SourceType.Autoripper || sourceType == SourceType.CustomRipper || sourceType == SourceType.ShoutCastRipper;
        }

        /// <summary>
        /// True for items that fulfil a wish of the wishlist.
        /// </summary>
        public bool isWishItem()
        {
            return sourceType == MediaManager.SourceType.Wishlist;
        }
    }

    public class ConverterData
    {
        public bool useCustomOutputFolder { get; set; }
        public string customOutputFolderPath { get; set; }
        public bool isAudioBook { get; set; }
        public string profileName { get; set; }
        public bool automaticQuality { get; set; }
        public bool halveSizeUsed { get; set; }
        public int droppedFrames { get; set; }
        public int correctedFrames { get; set; }
        public int deliveredFrames { get; set; }
        public int recordingMethod { get; set; }
        public int conversionQualityPercent { get; set; }
        public int conversionResult { get; set; }
        /// <summary>Capture errors of the four passes.</summary>
        public int[] captureErrors { get; set; } = new int[4];
    }

    public class FileTagsData
    {
        public string artist { get; set; }
        public string albumArtist { get; set; }
        public string album { get; set; }
        public string genre { get; set; }
        public string FILETAGSDATA_pureTitle { get; set; }
        public string FILETAGSDATA_titleSuffix { get; set; }
        public int trackNumber { get; set; }
        public int year { get; set; }
        /// <summary>Milliseconds.</summary>
        public double duration { get; set; }
        public string pictureFilePath { get; set; }
        public string pictureUrl { get; set; }
        public string lyrics { get; set; }
        public string sourceUrl { get; set; }
        public string serie { get; set; }
        public int seasonNr { get; set; }
        public string episode { get; set; }
        public int episodeNr { get; set; }
        public string tvNetworkName { get; set; }
        public string directors { get; set; }
        public string producers { get; set; }
        public string actors { get; set; }
        public string writers { get; set; }
        public string productionCompany { get; set; }
        public string movieDescription { get; set; }
        public string subtitles { get; set; }
        public int movieType { get; set; }
        public List<FragmentToSkip> fragmentsToSkip { get; set; }
    }

    public class RippedFileData
    {
        public string stationName { get; set; }
        public string streamUId { get; set; }
        public int beginFading { get; set; }
        public int endFading { get; set; }
        public int beginMissingMiliSec { get; set; }
        public int endMissingMiliSec { get; set; }
        public ECutQuality trackCutQuality { get; set; }
        public DateTime recStartTime { get; set; }
        public DateTime recEndTime { get; set; }
    }

    public class OriginalFileData
    {
        public string filePath { get; set; }
        public string desiredFilename { get; set; }
        public bool hasVideo { get; set; }
        public bool isProtected { get; set; }
    }

    public class SearchData
    {
        public bool isSubjectToCopyrigth { get; set; }
        public bool isCriticalCopyright { get; set; }
        public string clipUID { get; set; }
        public string resultXML { get; set; }
        public int searchRating { get; set; }
    }

    public class CaptureData
    {
        public bool isStreamRecordingContinuous { get; set; }
    }
}
