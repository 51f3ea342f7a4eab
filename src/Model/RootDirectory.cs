using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace MediaManager.Model
{
    /// <summary>
    /// A folder of a device whose files belong to the collection. Its type tells what kind of
    /// media the folder holds.
    /// </summary>
    public class RootDirectory
    {
        private static readonly char[] separators = { '\\', '/' };

        private string fullPath;

        public enum Types
        {
            All,
            Music,
            Movies,
            TvSeries,
            Plugin,
            SystemRoot
        }

        public RootDirectory()
        {
        }

        public RootDirectory(string fullPath, Types type = Types.All)
        {
            FullPath = fullPath;
            Type = type;
        }

        public string FullPath
        {
            get => fullPath;
            set
            {
                fullPath = value;
                NormalizedPath = TrimSeparators(value).ToNormalizedString();
            }
        }

        public Types Type { get; set; }

        /// <summary>
        /// The path in normalized form, without a trailing separator.
        /// </summary>
        [XmlIgnore]
        public NormalizedString NormalizedPath { get; private set; }

        /// <summary>
        /// Whether the path is this folder or lies below it. "C:\Music" contains "C:\Music\a.mp3"
        /// but not "C:\Music2\a.mp3".
        /// </summary>
        public bool Contains(NormalizedString path)
        {
            if (path == null || NormalizedPath == null || NormalizedPath.Normalized.Length == 0)
            {
                return false;
            }

            var root = NormalizedPath.Normalized;
            var text = path.Normalized;
            if (!text.StartsWith(root, StringComparison.Ordinal))
            {
                return false;
            }

            return text.Length == root.Length || separators.Contains(text[root.Length]) || separators.Contains(root[root.Length - 1]);
        }

        /// <summary>
        /// The folders without empty ones, without repeated ones and without those that lie inside
        /// another of the folders, so that every file is visited once.
        /// </summary>
        public static IEnumerable<RootDirectory> GetCleanedRootDirectories(IEnumerable<RootDirectory> rootDirectories)
        {
            var candidates = rootDirectories
                .Where(d => !string.IsNullOrEmpty(d?.NormalizedPath?.Normalized))
                .GroupBy(d => d.NormalizedPath)
                .Select(g => g.First())
                .ToList();

            return candidates.Where(d => !candidates.Any(o => !ReferenceEquals(o, d) && o.Contains(d.NormalizedPath))).ToList();
        }

        /// <summary>
        /// The deepest folder all paths lie in, with a trailing separator, for example "C:\Media\"
        /// for "C:\Media\Music" and "C:\Media\Movies". Empty when there is none.
        /// </summary>
        public static string GetCommonFolder(IEnumerable<string> paths)
        {
            var splitPaths = paths.Where(p => !string.IsNullOrEmpty(p))
                .Select(p => TrimSeparators(p).Split(separators))
                .ToList();
            if (splitPaths.Count == 0)
            {
                return string.Empty;
            }

            var common = splitPaths[0].ToList();
            foreach (var parts in splitPaths.Skip(1))
            {
                var length = 0;
                while (length < common.Count && length < parts.Length && string.Equals(common[length], parts[length], StringComparison.OrdinalIgnoreCase))
                {
                    length++;
                }

                common.RemoveRange(length, common.Count - length);
            }

            if (common.Count == 0)
            {
                return string.Empty;
            }

            return string.Join(Path.DirectorySeparatorChar.ToString(), common) + Path.DirectorySeparatorChar;
        }

        private static string TrimSeparators(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return path;
            }

            var trimmed = path.TrimEnd(separators);
            // A bare root such as "/" keeps its separator.
            return trimmed.Length == 0 ? path.Substring(0, 1) : trimmed;
        }

        public override string ToString()
        {
            return $"{Type}: {FullPath}";
        }
    }
}
