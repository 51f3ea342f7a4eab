// Stand-in for the maker's general sequence extensions, which every file of the module uses without an import (so they sit in the global namespace).
using System;
using System.Collections.Generic;
using System.Linq;

public static class EnumerableExtensions
{
    /// <summary>
    /// Skips the null items.
    /// </summary>
    public static IEnumerable<T> NotNull<T>(this IEnumerable<T> source)
    {
        return source.Where(item => item != null);
    }

    /// <summary>
    /// Runs the action for each item, in order.
    /// </summary>
    public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
    {
        foreach (var item in source)
        {
            action(item);
        }
    }

    /// <summary>
    /// Returns the sequence itself when it already is an array, otherwise copies it into one; null
    /// gives an empty array.
    /// </summary>
    public static T[] ToArrayIfNeeded<T>(this IEnumerable<T> source)
    {
        return source as T[] ?? source?.ToArray() ?? new T[0];
    }

    /// <summary>
    /// Returns the sequence itself when it already is a list, otherwise copies it into one; null
    /// gives an empty list.
    /// </summary>
    public static List<T> ToListIfNeeded<T>(this IEnumerable<T> source)
    {
        return source as List<T> ?? source?.ToList() ?? new List<T>();
    }

    /// <summary>
    /// Index of the first item that matches, or -1 when none does.
    /// </summary>
    public static int FindIndex<T>(this IEnumerable<T> source, Func<T, bool> match)
    {
        int index = 0;
        foreach (var item in source)
        {
            if (match(item))
            {
                return index;
            }
            index++;
        }
        return -1;
    }

    /// <summary>
    /// A sequence holding just this item.
    /// </summary>
    public static IEnumerable<T> Yield<T>(this T item)
    {
        yield return item;
    }
}
