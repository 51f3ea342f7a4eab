// Stand-in for the maker's string extensions: empty-text handling and MD5 hashing.
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace BelsaTra.Utils
{
    public static class StringExtensions
    {
        /// <summary>
        /// Returns null for null or empty text, otherwise the text.
        /// </summary>
        public static string ToNullIfEmpty(this string text)
        {
            return string.IsNullOrEmpty(text) ? null : text;
        }

        /// <summary>
        /// Skips null and empty texts.
        /// </summary>
        public static IEnumerable<string> NotNullOrEmpty(this IEnumerable<string> source)
        {
            return source.Where(text => !string.IsNullOrEmpty(text));
        }

        /// <summary>
        /// The MD5 hash of the text's UTF-8 bytes as 32 lower-case hex digits.
        /// </summary>
        public static string CalculateMD5Hash(this string text)
        {
            using (var md5 = MD5.Create())
            {
                var hash = md5.ComputeHash(Encoding.UTF8.GetBytes(text));
                var builder = new StringBuilder(hash.Length * 2);
                foreach (var b in hash)
                {
                    builder.Append(b.ToString("x2"));
                }
                return builder.ToString();
            }
        }
    }
}
