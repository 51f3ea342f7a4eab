using System;
using System.Collections.Generic;

namespace MediaManager.ViewModel
{
    /// <summary>
    /// Comparisons that put "default" values (null, 0, an empty text or a given default) at the
    /// start or at the end, whatever their natural order.
    /// </summary>
    public static class ComparerHelper
    {
        /// <summary>
        /// Compares the keys of two items; items whose key is the default come first.
        /// </summary>
        public static int CompareDefaultFirst<T, TKey>(this T x, T y, Func<T, TKey> keySelector, TKey defaultValue = default(TKey))
        {
            return CompareDefaultFirst(keySelector(x), keySelector(y), defaultValue);
        }

        /// <summary>
        /// Compares the keys of two items; items whose key is the default come last.
        /// </summary>
        public static int CompareDefaultLast<T, TKey>(this T x, T y, Func<T, TKey> keySelector, TKey defaultValue = default(TKey))
        {
            return CompareDefaultLast(keySelector(x), keySelector(y), defaultValue);
        }

        /// <summary>
        /// Compares two values; a default value comes before any other.
        /// </summary>
        public static int CompareDefaultFirst<T>(T x, T y, T defaultValue = default(T))
        {
            return CompareWithDefault(x, y, defaultValue, -1);
        }

        /// <summary>
        /// Compares two values; a default value comes after any other.
        /// </summary>
        public static int CompareDefaultLast<T>(T x, T y, T defaultValue = default(T))
        {
            return CompareWithDefault(x, y, defaultValue, 1);
        }

        /// <summary>
        /// Orders nulls: null when both are set (the caller goes on comparing), 0 when both are
        /// null, otherwise the null one comes last.
        /// </summary>
        public static int? CompareForNull(object x, object y)
        {
            if (x != null && y != null)
                return null;
            if (x == null && y == null)
                return 0;
            return x == null ? 1 : -1;
        }

        /// <summary>
        /// Natural order of two values; texts compare without case.
        /// </summary>
        public static int Compare<T>(T x, T y)
        {
            if (x is string xText && y is string yText)
                return string.Compare(xText, yText, StringComparison.CurrentCultureIgnoreCase);
            return Comparer<T>.Default.Compare(x, y);
        }

        private static int CompareWithDefault<T>(T x, T y, T defaultValue, int defaultSign)
        {
            bool xIsDefault = IsDefault(x, defaultValue);
            bool yIsDefault = IsDefault(y, defaultValue);

            if (xIsDefault && yIsDefault)
                return 0;
            if (xIsDefault)
                return defaultSign;
            if (yIsDefault)
                return -defaultSign;

            return Compare(x, y);
        }

        private static bool IsDefault<T>(T value, T defaultValue)
        {
            if (value == null)
                return true;
            if (value is string text && text.Length == 0)
                return true;
            return EqualityComparer<T>.Default.Equals(value, defaultValue);
        }
    }
}
