/*
 * Describes the media-file properties that rules can read, write and format, each as a
 * FileAttribute with a name, a value type and a default value. Each instance wraps a getter and
 * setter over MediaFile. Any other FileBase reads as null and ignores writes. Subclasses for text,
 * integer and date values supply their own format syntax and a matching CheckStringFormat, and
 * Format turns any formatting exception into null. Every public static FileAttribute property is
 * gathered by reflection into a normalized-name dictionary, which backs GetFileAttribute and
 * AllAttributes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using ManagedInterfaces;
using MediaManager.Model;
using MediaManager.Utils;
using BelsaTra.Utils;

namespace MediaManager.Reorganize
{
    public abstract class FileAttribute
    {
        private readonly Func<FileBase, object> getValueFunc;
        private readonly Action<FileBase, object> setValueFunc;

        public abstract Type Type { get; }

        /// <summary>
        /// Private, so only the nested attribute classes can derive.
        /// </summary>
        private FileAttribute(string name, Func<MediaFile, object> getValueFunc, Action<MediaFile, object> setValueFunc, object defaultValue)
        {
            Name = name;
            this.getValueFunc = f => f is MediaFile mediaFile ? getValueFunc(mediaFile) : null;
            this.setValueFunc = (f, v) =>
            {
                if (f is MediaFile mediaFile)
                    setValueFunc(mediaFile, v);
            };
            DefaultValue = defaultValue;
        }

        public string Name { get; }
        public object DefaultValue { get; }
        /// <summary>
        /// Returns null instead of throwing when the format or the value cannot be formatted.
        /// </summary>
        public string Format(string format, object value)
        {
            try
            {
                return OnFormat(format, value);
            }
            catch (Exception)
            {
                return null;
            }
        }

        protected virtual string OnFormat(string format, object value)
        {
            // Wraps the user format in a composite item: format D2 with value 7 becomes {0:D2} and
            // yields 07.
            return string.Format($"{{0:{format}}}", value);
        }

        public virtual bool CheckStringFormat(string stringFormat, out string errorMessage)
        {
            errorMessage = null;
            try
            {
                // Validates by trial-formatting the default value; the text is discarded and only
                // an exception counts as failure.
                string.Format($"{{0:{stringFormat}}}", DefaultValue);
                return true;
            }
            catch (Exception e)
            {
                errorMessage = e.Message;
                return false;
            }
        }

        public object GetValue(FileBase file)
        {
            return getValueFunc(file);
        }

        public void SetValue(FileBase file, object value)
        {
            setValueFunc(file, value);
        }

        private static DateTime OnGetStartTime(MediaFile file)
        {
            // A zero Unix recording start means no recording time, so the time the file was added
            // is used instead.
            return file.Autorip.RecStartTimeUnix != 0 ? GetLocalDate(file.Autorip.RecStartTime) : file.AddedTime;
        }

        private static DateTime GetLocalDate(DateTime dateTime)
        {
            // The value for Unix time 0 is left unconverted, so it stays equal to the default used
            // by StartDateTime and EndDateTime.
            return dateTime != UnixTimeUtils.UnixTimeToDateTime(0) ? dateTime.ToLocalTime() : dateTime;
        }

        private static void OnSetStation(MediaFile file, string value)
        {
            // Mirrors the Station getter: for these files the station lives in Artist, and
            // AlbumArtist is set to the same value.
            if (file.IsMae)
                file.Artist = file.AlbumArtist = value;
            else
                file.Autorip.StationName = value;
        }

        private static void OnSetFileName(MediaFile file, string value)
        {
            // Keeps folder and extension: C:\Music\old.mp3 renamed to new becomes
            // C:\Music\new.mp3.
            file.Path = Path.Combine(Path.GetDirectoryName(file.Path), value + Path.GetExtension(file.Path));
        }

        private static string OnGetFirstPlaylist(MediaFile file)
        {
            // Files without a device keep the playlist name in extended data for their path.
            // Otherwise the result is the name of the first user playlist containing a track for
            // this file, or null.
            return file.Device == null
                ? DataExtensionHelper.GetExtendedData<string>(file.Path, "Playlist", null)
                : MoManager.Instance.MiniPlayerVm.UserPlaylists.FirstOrDefault(p => p.MediaTracks.Any(t => t?.MediaFile?.Entity == file))?.Name;
        }

        public static IEnumerable<FileAttribute> AllAttributes => allAttributes.Values;

        public static FileAttribute GetFileAttribute(string name) => 
            allAttributes.TryGetValue(name.ToNormalizedString(), out FileAttribute result)
            ? result : null;
        
        
        private abstract class Attribute<T> : FileAttribute
        {
            /// <summary>
            /// The setter unboxes with (T)v, so a value of another type, or null for int and
            /// DateTime, throws.
            /// </summary>
            public Attribute(string name, Func<MediaFile, T> getValueFunc, Action<MediaFile, T> setValueFunc, object defaultValue)
                : base(name, f => getValueFunc(f), (f, v) => setValueFunc(f, (T)v), defaultValue)
            {

            }

            public override Type Type => typeof(T);
        }


        private class StringAttribute : Attribute<string>
        {
            public StringAttribute(string name, Func<MediaFile, string> getValueFunc, Action<MediaFile, string> setValueFunc, string defaultValue = null)
                : base(name, getValueFunc, setValueFunc, defaultValue)
            {

            }

            /// <summary>
            /// Accepts only an empty format or one of the three case styles, compared
            /// case-sensitively after trimming.
            /// </summary>
            public override bool CheckStringFormat(string stringFormat, out string errorMessage)
            {
                switch (stringFormat?.Trim())
                {
                    case null:
                    case "":
                    case "Aa":
                    case "aa":
                    case "AA":
                        errorMessage = null;
                        return true;
                    default:
                        errorMessage = GUIUtils.GetStringResource("RuleEditor_Error_AllowedFormatsForText");
                        return false;
                }
            }

            protected override string OnFormat(string format, object value)
            {
                var retVal = $"{value}";
                switch (format?.Trim())
                {
                    case null:
                    case "":
                        return retVal;
                    case "aa":
                        return retVal.ToLower();
                    case "AA":
                        return retVal.ToUpper();
                    case "Aa":
                        // Capitalizes the first character of each whitespace-separated word and
                        // lowers the rest, keeping the preceding whitespace through group 1: hELLO
                        // wORLD gives Hello World.
                        return Regex.Replace(retVal, @"(^|\s)(\S)(\S*)",
                            m => $@"{m.Groups[1]}{m.Groups[2].Value.ToUpper()}{m.Groups[3].Value.ToLower()}");
                    default:
                        return base.OnFormat(format, value);
                }
            }
        }

        private class IntAttribute : Attribute<int>
        {
            public IntAttribute(string name, Func<MediaFile, int> getValueFunc, Action<MediaFile, int> setValueFunc, int defaultValue = 0)
                : base(name, getValueFunc, setValueFunc, defaultValue)
            {

            }

            public override bool CheckStringFormat(string stringFormat, out string errorMessage)
            {
                return base.CheckStringFormat(UpdateFormat(stringFormat), out errorMessage);
            }

            protected override string OnFormat(string format, object value)
            {
                return base.OnFormat(UpdateFormat(format), value);
            }

            /// <summary>
            /// Escapes dots and commas so they print literally instead of acting as decimal point
            /// or group separator: format 00.00 with 1234 becomes 00\.00 and yields 12.34.
            /// </summary>
            private string UpdateFormat(string format) => format?.Replace(".", @"\.").Replace(",", @"\,");
        }

        private class DateTimeAttribute : Attribute<DateTime>
        {
            public DateTimeAttribute(string name, Func<MediaFile, DateTime> getValueFunc, Action<MediaFile, DateTime> setValueFunc, DateTime defaultValue = default(DateTime))
                : base(name, getValueFunc, setValueFunc, defaultValue)
            {

            }

            protected override string OnFormat(string format, object value)
            {
                DateTime dateTime;
                if (value is DateTime)
                    dateTime = (DateTime)value;
                else
                    return "";
                // A format naming system, date or time switches to keyword substitution instead of
                // a .NET format string. A null format makes Regex.IsMatch throw, and Format turns
                // that into null.
                if (Regex.IsMatch(format, "system|date|time", RegexOptions.IgnoreCase))
                {
                    var cultureInfo = CultureInfo.CurrentUICulture;
                    // A leading system prefix selects the installed UI culture; otherwise the
                    // current UI culture supplies the patterns. Example: system date time gives
                    // the installed culture's short date, a space, then its short time.
                    if (format.StartsWith("system", StringComparison.OrdinalIgnoreCase))
                    {
                        cultureInfo = CultureInfo.InstalledUICulture;
                        format = format.Substring("system".Length).TrimStart();
                    }
                    // Date is replaced before time; matching ignores case, as the test above does.
                    return Regex.Replace(Regex.Replace(format, @"date", 
                        dateTime.ToString(cultureInfo.DateTimeFormat.ShortDatePattern), RegexOptions.IgnoreCase), @"time", 
                        dateTime.ToString(cultureInfo.DateTimeFormat.ShortTimePattern), RegexOptions.IgnoreCase);
                }
                return base.OnFormat(format, value);
            }

            public override bool CheckStringFormat(string stringFormat, out string errorMessage)
            {
                var format = (stringFormat??"").ToLowerInvariant();
                // Keyword formats are accepted without a trial run; other formats are
                // trial-formatted against the default value.
                if (format.Contains("system") || format.Contains("date") || format.Contains("time"))
                {
                    errorMessage = null;
                    return true;
                }
                return base.CheckStringFormat(stringFormat, out errorMessage);
            }
        }

        #region Static Attribute Property
        public static FileAttribute Artist { get; } = new StringAttribute("Artist", f => f.Artist, (f, v) => f.Artist = v);
        public static FileAttribute AlbumArtist { get; } = new StringAttribute("AlbumArtist", f => f.AlbumArtist, (f, v) => f.AlbumArtist = v);
        public static FileAttribute Album { get; } = new StringAttribute("Album", f => f.Album, (f, v) => f.Album = v);
        public static FileAttribute Genre { get; } = new StringAttribute("Genre", f => f.Genre, (f, v) => f.Genre = v);
        /// <summary>
        /// Reads Title but writes PureTitle.
        /// </summary>
        public static FileAttribute Title { get; } = new StringAttribute("Title", f => f.Title, (f, v) => f.PureTitle = v);
        public static FileAttribute TrackNumber { get; } = new IntAttribute("TrackNumber", f => f.TrackNumber, (f, v) => f.TrackNumber = v);
        public static FileAttribute Year { get; } = new IntAttribute("Year", f => f.Year, (f, v) => f.Year = v);
        public static FileAttribute Source { get; } = new StringAttribute("Source", f => f.SourceName, (f, v) => f.SourceName = v);
        /// <summary>
        /// Season is reported only when an episode number is set, and episode only when a season is
        /// set, so a lone season or lone episode number reads as 0.
        /// </summary>
        public static FileAttribute SeasonNumber { get; } = new IntAttribute("SeasonNumber", f => f.Video.TvEpisodeNumber > 0 ? f.Video.TvSeasonNumber : 0, (f, v) => f.Video.TvSeasonNumber = v);
        public static FileAttribute EpisodeNumber { get; } = new IntAttribute("EpisodeNumber", f => f.Video.TvSeasonNumber > 0 ? f.Video.TvEpisodeNumber : 0, (f, v) => f.Video.TvEpisodeNumber = v);        
        /// <summary>
        /// The default is the DateTime for Unix time 0, which is also the value CheckStringFormat
        /// trial-formats.
        /// </summary>
        public static FileAttribute StartDateTime { get; } = new DateTimeAttribute("StartDateTime", OnGetStartTime, (f, v) => f.Autorip.RecStartTime = v, UnixTimeUtils.UnixTimeToDateTime(0));
        public static FileAttribute EndDateTime { get; } = new DateTimeAttribute("EndDateTime", f => GetLocalDate(f.Autorip.RecEndTime), (f, v) => f.Autorip.RecEndTime = v, UnixTimeUtils.UnixTimeToDateTime(0));
        public static FileAttribute Station { get; } = new StringAttribute("Station", f => f.IsMae ? f.Artist : f.Autorip.StationName, OnSetStation);
        public static FileAttribute FileName { get; } = new StringAttribute(@"FileName", f => Path.GetFileNameWithoutExtension(f.Path), OnSetFileName);
        public static FileAttribute Playlist { get; } = new StringAttribute(@"Playlist", OnGetFirstPlaylist, (f, v) => DataExtensionHelper.SetExtendedData(f.Path, "Playlist", v));
        #endregion

        /// <summary>
        /// Built from every public static property of type FileAttribute. Static initializers run
        /// in text order, so this field must stay below those properties, or their values would
        /// still be null here. Two names that normalize alike would throw while the type
        /// initializes.
        /// </summary>
        private static readonly Dictionary<NormalizedString,FileAttribute> allAttributes = typeof(FileAttribute).GetProperties()
                .Where(p => p.PropertyType == typeof(FileAttribute)).Select(p => p.GetValue(null) as FileAttribute)
                                .ToDictionary(f => f.Name.ToNormalizedString(), f => f);

    }
}
