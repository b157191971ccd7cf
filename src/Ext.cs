/*
 * Provides a DistinctBy that lazily keeps the first element seen for each key.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PluginAviCapture
{
    internal static class Ext
    {
        public static IEnumerable<TSource> DistinctBy<TSource, TKey>(this IEnumerable<TSource> source,
                                              Func<TSource, TKey> keySelector)
        {
            HashSet<TKey> knownKeys = new HashSet<TKey>();
            // HashSet.Add returns false for a key it already holds, so later duplicates are
            // filtered out.
            return source.Where(element => knownKeys.Add(keySelector(element)));
        }
    }
}
