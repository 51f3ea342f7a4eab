// Stand-in for the maker's hash code helper: combines the hash codes of several values.
namespace BelsaTra.Utils
{
    public static class HashCodeHelper
    {
        /// <summary>
        /// Combines the values' hash codes in order; null counts as 0.
        /// </summary>
        public static int BuildHashCode(params object[] values)
        {
            unchecked
            {
                int hash = 17;
                foreach (var value in values)
                {
                    hash = hash * 31 + (value?.GetHashCode() ?? 0);
                }
                return hash;
            }
        }
    }
}
