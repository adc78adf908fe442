// Stand-in for ModestTree's LinqExtensions (the utility library inside Zenject/Extenject), written for
// this project's stand-in engine.
using System.Collections.Generic;

namespace ModestTree
{
    /// <summary>
    /// Sequence helpers that the game uses from Zenject's ModestTree namespace.
    /// </summary>
    public static class LinqExtensions
    {
        public static bool IsEmpty<T>(this IEnumerable<T> sequence)
        {
            using (var enumerator = sequence.GetEnumerator())
            {
                return !enumerator.MoveNext();
            }
        }
    }
}
