// Stand-in for the maker's path extensions: trimming trailing directory separators.
namespace BelsaTra
{
    public static class PathExtensions
    {
        /// <summary>
        /// Removes trailing directory separators ("\" and "/"), except from a bare root such as "\".
        /// </summary>
        public static string TrimDirectorySeparator(this string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return path;
            }
            var trimmed = path.TrimEnd('\\', '/');
            return trimmed.Length == 0 ? path.Substring(0, 1) : trimmed;
        }
    }
}
