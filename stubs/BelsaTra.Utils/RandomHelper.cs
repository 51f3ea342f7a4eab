// Stand-in for the maker's random helper: shuffles a list in place.
using System;
using System.Collections.Generic;

namespace BelsaTra.Utils
{
    public static class RandomHelper
    {
        /// <summary>
        /// Puts the list's items in random order (Fisher-Yates), drawing from the given generator,
        /// so the same seed gives the same order.
        /// </summary>
        public static void Shuffle<T>(Random random, IList<T> list)
        {
            for (int i = list.Count - 1; i > 0; i--)
            {
                int j = random.Next(i + 1);
                T item = list[i];
                list[i] = list[j];
                list[j] = item;
            }
        }
    }
}
