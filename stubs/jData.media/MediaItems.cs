// Stand-in for the host's server data of tracks, artists, genres and albums, as the artist browser and the search exchange them.
using System.Collections.Generic;

namespace jData.media
{
    /// <summary>
    /// Server data that can carry extra values, e.g. which module proposed it.
    /// </summary>
    public abstract class ExtendableData
    {
        private readonly Dictionary<string, object> extendedData = new Dictionary<string, object>();

        public void SetExtendedData(string key, object value)
        {
            extendedData[key] = value;
        }
    }

    public class Track : ExtendableData
    {
        public string title { get; set; }
        public string artist { get; set; }
        public string artistUID { get; set; }
        public string albumArtist { get; set; }
        public string album { get; set; }
        public int year { get; set; }
        public string trackNr { get; set; }
        public string coverURL { get; set; }
    }

    public class Artist : ExtendableData
    {
        public string artist { get; set; }
        public string artistUID { get; set; }
    }

    public class Genre : ExtendableData
    {
        public string genre { get; set; }
        public string genreUID { get; set; }
    }

    public class Album : ExtendableData
    {
        public string name { get; set; }
        public string albumArtist { get; set; }
    }
}
