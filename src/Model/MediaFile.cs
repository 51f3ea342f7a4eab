using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;
using GalaSoft.MvvmLight.Messaging;

namespace MediaManager.Model
{
    /// <summary>
    /// An audio or video file of a collection with its tags and the details of where it came from.
    /// The normalized names it offers are the keys of its genre, artist and album.
    /// </summary>
    public class MediaFile : FileBase
    {
        /// <summary>
        /// Values that <see cref="MergeTo"/> always takes from the source: what a scan reads from
        /// the file and its tags. All other values (where the file came from, review state, ...) are
        /// taken only when the source has them, so a rescan keeps them.
        /// </summary>
        private static readonly HashSet<string> fileAndTagProperties = new HashSet<string>
        {
            nameof(Path), nameof(Size), nameof(ModifiedTime), nameof(ScanTime), nameof(Hash), nameof(Flags),
            nameof(MediaType), nameof(Artist), nameof(AlbumArtist), nameof(Album), nameof(Genre),
            nameof(PureTitle), nameof(TitleSuffix), nameof(TrackNumber), nameof(Year), nameof(Bitrate),
            nameof(DurationTicks), nameof(Lyrics), nameof(PictureNamesText)
        };

        private static readonly MediaFile newMediaFile = new MediaFile();

        private Session session;
        private int sessionId;
        private string artist;
        private string albumArtist;
        private string album;
        private string genre;
        private string pureTitle;
        private string titleSuffix;
        private NormalizedString normalizedArtist;
        private NormalizedString normalizedAlbumArtist;
        private NormalizedString normalizedAlbum;
        private NormalizedString normalizedGenre;
        private NormalizedString normalizedPureTitle;
        private NormalizedString normalizedTitle;
        private NormalizedString normalizedTitleSuffix;
        private AutoripInfo autorip;
        private ConvertInfo convert;
        private MusicSearchInfo musicSearch;
        private VideoInfo video;

        /// <summary>
        /// Values that a pending change will give the file. A value that is set decides in place
        /// of the file's own value.
        /// </summary>
        public class TargetValues
        {
            public MediaTypes? MediaType { get; set; }
        }

        /// <summary>
        /// Folder the picture names of all media files are looked up in.
        /// </summary>
        public static string CoversFolder { get; set; }

        #region Stored values

        public int Session_Id
        {
            get => session?.Id ?? sessionId;
            set => sessionId = value;
        }

        public MediaTypes MediaType { get; set; }

        public SourceType SourceType { get; set; }

        public string Artist
        {
            get => artist;
            set
            {
                artist = value;
                normalizedArtist = null;
            }
        }

        public string AlbumArtist
        {
            get => albumArtist;
            set
            {
                albumArtist = value;
                normalizedAlbumArtist = null;
            }
        }

        public string Album
        {
            get => album;
            set
            {
                album = value;
                normalizedAlbum = null;
            }
        }

        public string Genre
        {
            get => genre;
            set
            {
                genre = value;
                normalizedGenre = null;
            }
        }

        /// <summary>
        /// The title without its suffix, e.g. "Song" of "Song (Live)".
        /// </summary>
        public string PureTitle
        {
            get => pureTitle;
            set
            {
                pureTitle = value;
                normalizedPureTitle = null;
                normalizedTitle = null;
            }
        }

        /// <summary>
        /// The part of the title after the pure title, e.g. "(Live)".
        /// </summary>
        public string TitleSuffix
        {
            get => titleSuffix;
            set
            {
                titleSuffix = value;
                normalizedTitle = null;
                normalizedTitleSuffix = null;
            }
        }

        public int TrackNumber { get; set; }

        public int Year { get; set; }

        /// <summary>
        /// Bits per second.
        /// </summary>
        public int Bitrate { get; set; }

        /// <summary>
        /// The store's form of <see cref="Duration"/>.
        /// </summary>
        public long DurationTicks { get; set; }

        public string Lyrics { get; set; }

        /// <summary>
        /// The store's form of <see cref="PictureNames"/>: one name per line.
        /// </summary>
        public string PictureNamesText
        {
            get => PictureNames.Count == 0 ? null : string.Join("\n", PictureNames);
            set => PictureNames = string.IsNullOrEmpty(value) ? new List<string>() : value.Split('\n').Where(n => n.Length > 0).ToList();
        }

        /// <summary>
        /// Id of the clip in the collection service or in the search source.
        /// </summary>
        public string ClipUid { get; set; }

        public bool IsReviewed { get; set; }

        /// <summary>
        /// Whether the file is shown in duplicate lists; files that fulfil a wish are hidden there.
        /// </summary>
        public bool IsDuplicateVisible { get; set; } = true;

        public int AutoloadResultRating { get; set; }

        /// <summary>
        /// Station, plugin or site the file came from.
        /// </summary>
        public string SourceName { get; set; }

        public string SourceUrl { get; set; }

        public int SearchLinkId { get; set; }

        /// <summary>
        /// Computed by QualityScoreHelper; 0 means not computed yet.
        /// </summary>
        public int QualityScore { get; set; }

        #endregion

        [XmlIgnore]
        public Session Session
        {
            get => session;
            set
            {
                session = value;
                if (value != null)
                {
                    sessionId = value.Id;
                }
            }
        }

        /// <summary>
        /// Pictures of the file: names of files in the covers folder, or addresses.
        /// </summary>
        [XmlIgnore]
        public List<string> PictureNames { get; private set; } = new List<string>();

        [XmlIgnore]
        public TimeSpan Duration
        {
            get => TimeSpan.FromTicks(DurationTicks);
            set => DurationTicks = value.Ticks;
        }

        /// <summary>
        /// Pure title and suffix separated by a space.
        /// </summary>
        [XmlIgnore]
        public string Title => string.IsNullOrEmpty(TitleSuffix) ? PureTitle : $"{PureTitle} {TitleSuffix}".Trim();

        /// <summary>
        /// The artist the file is grouped under: the album artist when there is one, otherwise the
        /// artist. So the tracks of a compilation stay on one album.
        /// </summary>
        [XmlIgnore]
        public string ArtistToUse => string.IsNullOrWhiteSpace(AlbumArtist) ? Artist : AlbumArtist;

        [XmlIgnore]
        public NormalizedString NormalizedArtist => normalizedArtist ?? (normalizedArtist = NormalizeName(Artist));

        [XmlIgnore]
        public NormalizedString NormalizedAlbumArtist => normalizedAlbumArtist ?? (normalizedAlbumArtist = NormalizeName(AlbumArtist));

        [XmlIgnore]
        public NormalizedString NormalizedArtistToUse => NormalizedAlbumArtist ?? NormalizedArtist;

        [XmlIgnore]
        public NormalizedString NormalizedAlbum => normalizedAlbum ?? (normalizedAlbum = NormalizeName(Album));

        [XmlIgnore]
        public NormalizedString NormalizedGenre => normalizedGenre ?? (normalizedGenre = NormalizeName(Genre));

        [XmlIgnore]
        public NormalizedString NormalizedPureTitle => normalizedPureTitle ?? (normalizedPureTitle = NormalizeName(PureTitle));

        [XmlIgnore]
        public NormalizedString NormalizedTitleSuffix => normalizedTitleSuffix ?? (normalizedTitleSuffix = NormalizeName(TitleSuffix));

        [XmlIgnore]
        public NormalizedString NormalizedTitle => normalizedTitle ?? (normalizedTitle = NormalizeName(Title));

        [XmlIgnore]
        public TargetValues Target { get; } = new TargetValues();

        [XmlIgnore]
        public bool IsMusic => MediaType.IsMusic();

        [XmlIgnore]
        public bool IsMae => MediaType.IsMae();

        [XmlIgnore]
        public bool IsAudio => MediaType.IsAudio();

        [XmlIgnore]
        public bool IsVideo => MediaType.IsVideo();

        /// <summary>
        /// The file stands for a search result, not for a file the user has.
        /// </summary>
        [XmlIgnore]
        public bool IsSearchResult => Flags.HasFlag(FlagTypes.Search);

        /// <summary>
        /// Whether the file's path is the one the rules of its device give; set by the reorganizer.
        /// </summary>
        [XmlIgnore]
        public bool IsRuleCompliant { get; set; }

        /// <summary>
        /// Id of the file as the collection service knows it, made from the time it was added.
        /// </summary>
        [XmlIgnore]
        public string TormeraId => AddedTime == DateTime.MinValue ? null : AddedTime.Ticks.ToString(CultureInfo.InvariantCulture);

        /// <summary>
        /// Full paths (or addresses) of the pictures; names are looked up in the covers folder.
        /// </summary>
        [XmlIgnore]
        public IEnumerable<string> PicturePaths => PictureNames.Where(n => !string.IsNullOrEmpty(n)).Select(ToPicturePath);

        #region Additional infos

        [XmlIgnore]
        public AutoripInfo Autorip
        {
            get => autorip ?? (Autorip = new AutoripInfo());
            set => AttachInfo(ref autorip, value);
        }

        [XmlIgnore]
        public ConvertInfo Convert
        {
            get => convert ?? (Convert = new ConvertInfo());
            set => AttachInfo(ref convert, value);
        }

        [XmlIgnore]
        public MusicSearchInfo MusicSearch
        {
            get => musicSearch ?? (MusicSearch = new MusicSearchInfo());
            set => AttachInfo(ref musicSearch, value);
        }

        [XmlIgnore]
        public VideoInfo Video
        {
            get => video ?? (Video = new VideoInfo());
            set => AttachInfo(ref video, value);
        }

        /// <summary>
        /// All infos of the file, also those that hold only default values.
        /// </summary>
        [XmlIgnore]
        public IEnumerable<MediaFileInfo> AdditionalInfos => new MediaFileInfo[] { Autorip, Autorip.FpCutInfo, Convert, Convert.ConvertQuality, MusicSearch, Video };

        /// <summary>
        /// Makes <paramref name="info"/> this file's info of its kind.
        /// </summary>
        internal void SetInfo(MediaFileInfo info)
        {
            switch (info)
            {
                case AutoripInfo autoripInfo: Autorip = autoripInfo; break;
                case FingerprintCutInfo fpCutInfo: Autorip.FpCutInfo = fpCutInfo; break;
                case ConvertInfo convertInfo: Convert = convertInfo; break;
                case ConvertInfo.ConvertQualityInfo qualityInfo: Convert.ConvertQuality = qualityInfo; break;
                case MusicSearchInfo musicSearchInfo: MusicSearch = musicSearchInfo; break;
                case VideoInfo videoInfo: Video = videoInfo; break;
            }
        }

        private void AttachInfo<T>(ref T field, T info) where T : MediaFileInfo
        {
            field = info;
            if (info != null && info.MediaFile != this)
            {
                info.MediaFile = this;
            }
        }

        #endregion

        /// <summary>
        /// Sets the pure title and its suffix; without a suffix the whole title is the pure title.
        /// </summary>
        public void SetTitle(string pureTitle, string titleSuffix = null)
        {
            PureTitle = pureTitle;
            TitleSuffix = titleSuffix;
        }

        /// <summary>
        /// Adds a picture name or address once; empty names are ignored.
        /// </summary>
        public void AddPictureName(string pictureName)
        {
            if (!string.IsNullOrEmpty(pictureName) && !PictureNames.Contains(pictureName))
            {
                PictureNames.Add(pictureName);
            }
        }

        /// <summary>
        /// Tells the data and its views that the file changed: it is saved soon and shown again.
        /// </summary>
        public void Notify()
        {
            Messenger.Default.Send(new DataUpdateMessage(this), MessengerTokens.DataUpdate);
        }

        /// <summary>
        /// Merges the values of a newly scanned or received entry into the stored entry. Infos are
        /// merged only when the source has values in them.
        /// </summary>
        public override void MergeTo(EntityBase target)
        {
            base.MergeTo(target);

            if (!(target is MediaFile targetFile) || ReferenceEquals(targetFile, this))
            {
                return;
            }

            if (Session != null)
            {
                targetFile.Session = Session;
            }

            MergeInfo(autorip, targetFile.Autorip);
            MergeInfo(autorip?.FpCutInfo, targetFile.Autorip.FpCutInfo);
            MergeInfo(convert, targetFile.Convert);
            MergeInfo(convert?.ConvertQuality, targetFile.Convert.ConvertQuality);
            MergeInfo(musicSearch, targetFile.MusicSearch);
            MergeInfo(video, targetFile.Video);
        }

        /// <summary>
        /// Copies all values, the infos included, into a new entry.
        /// </summary>
        public override void CopyTo(FileBase target)
        {
            base.CopyTo(target);

            if (target is MediaFile targetFile)
            {
                targetFile.Session = Session;
                Autorip.MergeTo(targetFile.Autorip);
                Autorip.FpCutInfo.MergeTo(targetFile.Autorip.FpCutInfo);
                Convert.MergeTo(targetFile.Convert);
                Convert.ConvertQuality.MergeTo(targetFile.Convert.ConvertQuality);
                MusicSearch.MergeTo(targetFile.MusicSearch);
                Video.MergeTo(targetFile.Video);
            }
        }

        /// <summary>
        /// Gives <paramref name="target"/> what this search result knows about the track's
        /// source: the search details, the clip id, the source name and address where the target
        /// has none, and the pictures.
        /// </summary>
        public void MergeSearchResultTags(MediaFile target)
        {
            if (target == null || ReferenceEquals(target, this))
            {
                return;
            }

            MergeInfo(musicSearch, target.MusicSearch);

            if (string.IsNullOrEmpty(target.ClipUid))
            {
                target.ClipUid = ClipUid;
            }

            if (string.IsNullOrEmpty(target.SourceName))
            {
                target.SourceName = SourceName;
            }

            if (string.IsNullOrEmpty(target.SourceUrl))
            {
                target.SourceUrl = SourceUrl;
            }

            PictureNames.ForEach(target.AddPictureName);
        }

        /// <summary>
        /// Gives <paramref name="target"/> the music tags of this file; empty tags of this file
        /// leave the target's tags as they are.
        /// </summary>
        public void MergeMusicTags(MediaFile target)
        {
            if (target == null || ReferenceEquals(target, this))
            {
                return;
            }

            if (!string.IsNullOrEmpty(Artist)) target.Artist = Artist;
            if (!string.IsNullOrEmpty(AlbumArtist)) target.AlbumArtist = AlbumArtist;
            if (!string.IsNullOrEmpty(Album)) target.Album = Album;
            if (!string.IsNullOrEmpty(Genre)) target.Genre = Genre;
            if (!string.IsNullOrEmpty(PureTitle)) target.SetTitle(PureTitle, TitleSuffix);
            if (TrackNumber != 0) target.TrackNumber = TrackNumber;
            if (Year != 0) target.Year = Year;
            if (!string.IsNullOrEmpty(Lyrics)) target.Lyrics = Lyrics;

            PictureNames.ForEach(target.AddPictureName);
        }

        /// <summary>
        /// File and tag values are always merged; the others only when the source has a value
        /// other than that of a new media file. The session follows <see cref="Session"/>.
        /// </summary>
        protected override bool IsMerged(PropertyInfo property, object value)
        {
            if (fileAndTagProperties.Contains(property.Name))
            {
                return true;
            }

            return property.Name != nameof(Session_Id) && !Equals(value, property.GetValue(newMediaFile));
        }

        private static void MergeInfo(MediaFileInfo source, MediaFileInfo target)
        {
            if (source != null && !source.IsDefault)
            {
                source.MergeTo(target);
            }
        }

        private static NormalizedString NormalizeName(string name)
        {
            return string.IsNullOrWhiteSpace(name) ? null : name.ToNormalizedString();
        }

        private static string ToPicturePath(string pictureName)
        {
            if (Uri.TryCreate(pictureName, UriKind.Absolute, out _) || System.IO.Path.IsPathRooted(pictureName))
            {
                return pictureName;
            }

            return string.IsNullOrEmpty(CoversFolder) ? pictureName : System.IO.Path.Combine(CoversFolder, pictureName);
        }
    }
}
