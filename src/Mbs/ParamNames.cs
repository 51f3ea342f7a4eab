namespace MediaManager.Mbs
{
    /// <summary>
    /// Numeric parameter codes. Each value is the decimal form of the hex in its trailing comment,
    /// for example 4097 = 0x1001. The high nibble selects the group.
    /// </summary>
    public enum ParamNames
    {
        // 0x1000, 24bits long, for specified params
        TITLE = 4097, // 0x1001
        ARTIST = 4098, // 0x1002
        ALBUM = 4099, // 0x1003
        MEDIA_TYPE = 4100, // 0x1004
        RATING = 4101, // 0x1005
        SOURCE = 4102, // 0x1006
        THUMBNAIL   = 4103, // 0x1007 ThumbnailUrl
        NAME = 4104, // 0x1008;
        DESCRIPTION = 4105, // 0x1009
        DURATION    = 4106, // 0x100A;
        UPLOAD_DATE = 4107, // 0x100B;
        UPLOADER    = 4108, // 0x100C;
        TAGS        = 4109, // 0x100D;
        EXTENSION = 4110, // 0x100E;
        IS_VOLATILE = 4111, // 0x100F;
        IS_SLIDESHOW = 4112, // 0x1010;
        SLIDESHOW_BR_THRESHOLD = 4113, // 0x1011;
        BITRATE = 4114, // 0x1012;
        ADVANCED_ARTIST_AND_TITLE_DETECTION = 4115, // 0x1013;
        PLAYLIST_TITLE = 4116, // 0x1014;
        PLAYLIST_THUMBNAIL_URL = 4117, // 0x1015;
        PLAYLIST_DESCRIPTION = 4118, // 0x1016;

        /// <summary>
        /// Codes in the 0x1100 block, 4353 to 4361.
        /// </summary>
        PATH = 4353, // 0x1101
        CREATION_DATE = 4354, // 0x1102
        MODIFICATION_DATE = 4355, // 0x1103
        SIZE = 4356, // 0x1104
        PRICE = 4357, // 0x1105
        CONTENT_TYPE = 4358, // 0x1106
        SOURCE_PAGE_URL = 4359, // 0x1107
        AUTH_STRING = 4360, // 0x1108
        USERNAME = 4361, // 0x1109

        /// <summary>
        /// Codes in the 0x1200 block, starting at 4608.
        /// </summary>
        HAS_EXTRA_INFO      = 4608, // 0x1200;
        FULL_TITLE          = 4609, // 0x1201;
        THUMBNAIL_TYPE      = 4610, // 0x1202;
        USER_RATING         = 4611, // 0x1203;
        NR_OF_LIKES         = 4612, // 0x1204;
        NR_OF_DISLIKES      = 4613, // 0x1205;
        NR_OF_VIEWS         = 4614, // 0x1206;
        NR_OF_COMMENTS      = 4615, // 0x1207;
        CLIP_CATEGORIES     = 4616, // 0x1208;
        TRACK_NUMBER_ON_ALBUM=4617, // 0x1209;

        //
        // 0x2000, 24bits long, for general params
        //
        URL = 8193, // 0x2001
        UNIQUE_ID = 8194, // 0x2002
        CAN_MOVE_HERE = 8195, // 0x2003
        CAN_MKDIR_HERE = 8196, // 0x2004
        CAN_UPLOAD_HERE = 8197, // 0x2005
        CAN_BE_MOVED = 8198, // 0x2006
        REFERER = 8199, // 0x2007
        USER_AGENT = 8200, // 0x2008
        EXTRA_HEADERS = 8201, // 0x2009
        RW_TRACK_ID = 8202, // 0x200A
        RW_PLUGIN_ID = 8203, // 0x200B
        BUY_URL = 8204, // 0x200C
        BUY_ID = 8205, // 0x200D
        FORCE_ENCODE = 8206, // 0x200E
        FROM_WEBSTORAGE = 8207, // 0x200F
        RESOLVE_DATETIME = 8208, // 0x2010

        //
        // 0x3000, 24bits long, params for protocols: rtmp://, mms://, rtsp://, etc...
        //
        RTMP_TCURL = 12289, // 0x3001
        RTMP_APP = 12290, // 0x3002
        RTMP_SWF_URL = 12291, // 0x3003
        RTMP_PLAY_PAGE_URL = 12292, // 0x3004
        RTMP_PLAY_PATH = 12293, // 0x3005
        RTMP_FLASH_VER = 12294, // 0x3006

        //
        // 0x4000, 24bits long, for progress indicator
        //
        PROGRESS_CURRENT = 16385, // 0x4001
        PROGRESS_TOTAL = 16386, // 0x4002

        //
        // reserved for 'download manager'
        //
        HTTP_METHOD = 16387, // 0x4003
        HTTP_POST_BODY = 16388, // 0x4004
        DLD_RANGE = 16389, // 0x4005
        PARAMETERS_FOR_URL_RESOLVING = 16390, // 0x4006
        SUPPORTED_PARAMETERS = 16391, // 0x4007
        DOWNLOAD_HANDLER_TYPE = 16392, // 0x4008

        //
        // params set by storage
        //
        RESTORAGE_TOTAL_SPACE = 20481, // 0x5001
        RESTORAGE_CONSUMED_SPACE = 20482, // 0x5002
        RESTORAGE_FREE_SPACE = 20483, // 0x5003
        STORAGE_SPACE_UNIT = 20484, // 0x5004

        // for mbs.storage.json API. it is session cookie name
        // cookie_name  String  cookie name of client
        // username     String  username of client or guest
        STORAGE_CLIENT_DETECTED = 24577, // 0x6001
        STORAGE_CLIENT_USERNAME = 24578, // 0x6002

        ERROR_CODE = 32769, // 0x8001
        ERROR_MESSAGE = 32770, // 0x8002

        NEEDS_ALTERNATIVE_QUALITY_VIDEOS = 45062, // 0xB006
        NEEDS_AUDIO_ONLY_AND_VIDEO_ONLY_FORMATS = 45063, // 0xB007

        // 0xC000, 12 bits long
        // alternative quality video. each integer will be converted to hex-string
        // "description" and "url" will be combined as "description@url"
        // C000 - CFFF : url part   , "hqurl"
        // D000 - DFFF : desc part  , "hqdesc"
        ALTERNATIVE_QUALITY_VIDEO_URL = 49152, // 0xC000
        ALTERNATIVE_QUALITY_VIDEO_URL_LAST = 53247, // 0xCFFF

        ALTERNATIVE_QUALITY_VIDEO_DESC = 53248, // 0xD000
        ALTERNATIVE_QUALITY_VIDEO_DESC_LAST = 57343, // 0xDFFF

        //
        // additional divide param for slideshow
        //
        DETECTED_SLIDESHOW = 61441, // 0xF001

        //
        // audio param
        //
        RELATIVE_LOUDNESS = 61456, // 0xF010
    }
}
