/*
 * Finds the game's classes by short name, or by full name when several classes share that short
 * name.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PC.Host
{
    /// <summary>
    /// The game's own classes, found by name.
    /// </summary>
    public static class GameTypes
    {
        public static readonly Type[] All = typeof(PCGameController).Assembly.GetTypes();

        /// <summary>
        /// Short names used by more than one class are left out, so they must be looked up by full
        /// name.
        /// </summary>
        private static readonly Dictionary<string, Type> ByName = All
            .GroupBy(t => t.Name).Where(g => g.Count() == 1).ToDictionary(g => g.Key, g => g.First());

        public static Type Find(string name) =>
            ByName.TryGetValue(name, out var type) ? type : All.FirstOrDefault(t => t.FullName == name);
    }
}
