// Stand-in for ModestTree's MiscExtensions (the utility library inside Zenject/Extenject), written for
// this project's stand-in engine.
using System.Collections.Generic;

namespace ModestTree
{
    /// <summary>
    /// List helpers that the game uses from Zenject's ModestTree namespace.
    /// </summary>
    public static class MiscExtensions
    {
        /// <summary>
        /// The index of the first element equal to the item, or -1; lets arrays answer IndexOf.
        /// </summary>
        public static int IndexOf<T>(this IList<T> list, T item) => list.IndexOf(item);
    }
}
