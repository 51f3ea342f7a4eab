using System;

namespace MediaManager
{
    /// <summary>
    /// A text kept together with its normalized form (trimmed and lower-cased). Equality, hash code
    /// and ordering use only the normalized form, so "The Beatles " and "the beatles" are the same
    /// key.
    /// </summary>
    public class NormalizedString : IEquatable<NormalizedString>, IComparable<NormalizedString>, IComparable
    {
        /// <summary>
        /// The empty text.
        /// </summary>
        public static readonly NormalizedString Empty = new NormalizedString(string.Empty);

        public NormalizedString(string original)
        {
            Original = original ?? string.Empty;
            Normalized = Normalize(Original);
        }

        /// <summary>
        /// The text as it was given.
        /// </summary>
        public string Original { get; }

        /// <summary>
        /// The text used for comparing: trimmed and in invariant lower case.
        /// </summary>
        public string Normalized { get; }

        public static string Normalize(string text)
        {
            return (text ?? string.Empty).Trim().ToLowerInvariant();
        }

        public bool Equals(NormalizedString other)
        {
            return !ReferenceEquals(other, null) && string.Equals(Normalized, other.Normalized, StringComparison.Ordinal);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as NormalizedString);
        }

        public override int GetHashCode()
        {
            return Normalized.GetHashCode();
        }

        /// <summary>
        /// Orders by the normalized text; null comes first.
        /// </summary>
        public int CompareTo(NormalizedString other)
        {
            return ReferenceEquals(other, null) ? 1 : string.CompareOrdinal(Normalized, other.Normalized);
        }

        int IComparable.CompareTo(object obj)
        {
            return CompareTo(obj as NormalizedString);
        }

        public static bool operator ==(NormalizedString left, NormalizedString right)
        {
            return ReferenceEquals(left, null) ? ReferenceEquals(right, null) : left.Equals(right);
        }

        public static bool operator !=(NormalizedString left, NormalizedString right)
        {
            return !(left == right);
        }

        public override string ToString()
        {
            return Original;
        }
    }

    public static class NormalizedStringExtension
    {
        /// <summary>
        /// Null stays null, so a missing text never matches a present one.
        /// </summary>
        public static NormalizedString ToNormalizedString(this string text)
        {
            return text == null ? null : new NormalizedString(text);
        }
    }
}
