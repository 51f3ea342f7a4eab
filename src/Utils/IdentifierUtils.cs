using System;
using MediaManager.Model;

namespace MediaManager.Utils
{
    /// <summary>
    /// Builds the keys under which the in-memory dictionaries keep entities. Names and paths are
    /// compared in normalized form; composite keys are tuples, so they compare by value.
    /// </summary>
    internal static class IdentifierUtils
    {
        /// <summary>
        /// Key of a genre, an artist, a collection (by device id) or a path. Null stays null.
        /// </summary>
        public static NormalizedString GetIdentifier(string name)
        {
            return name.ToNormalizedString();
        }

        /// <summary>
        /// Key of an album. A missing artist counts as the empty artist, so an album without artist
        /// still has a valid key.
        /// </summary>
        public static object GetIdentifier(NormalizedString artistName, NormalizedString albumName)
        {
            return Tuple.Create(artistName ?? NormalizedString.Empty, albumName);
        }

        public static object GetIdentifier(string artistName, string albumName)
        {
            return GetIdentifier(artistName.ToNormalizedString(), albumName.ToNormalizedString());
        }

        public static object GetIdentifier(NormalizedString artistName, string title)
        {
            return GetIdentifier(artistName, title.ToNormalizedString());
        }

        /// <summary>
        /// Key of a category: its media type together with its name.
        /// </summary>
        public static object GetIdentifier(MediaTypes mediaType, NormalizedString categoryName)
        {
            return Tuple.Create(mediaType, categoryName ?? NormalizedString.Empty);
        }

        public static object GetIdentifier(MediaTypes mediaType, string categoryName)
        {
            return GetIdentifier(mediaType, categoryName.ToNormalizedString());
        }

        /// <summary>
        /// Key of a file: the key of its collection together with its normalized path.
        /// </summary>
        public static object GetIdentifier(Collection collection, string path)
        {
            return Tuple.Create(collection?.Identifier, path.ToNormalizedString());
        }
    }
}
