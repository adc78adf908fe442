// Stand-in for Sirenix.Utilities' LinqExtensions (Odin Inspector), written for this project's stand-in engine.
using System;
using System.Collections.Generic;

namespace Sirenix.Utilities
{
    /// <summary>
    /// Collection helpers that the scripts call from Odin's utilities.
    /// </summary>
    public static class LinqExtensions
    {
        /// <summary>
        /// Runs the action on each element at once and returns the sequence.
        /// </summary>
        public static IEnumerable<T> ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            foreach (var item in source)
            {
                action(item);
            }
            return source;
        }

        public static void AddRange<T>(this HashSet<T> hashSet, IEnumerable<T> range)
        {
            hashSet.UnionWith(range);
        }
    }
}
