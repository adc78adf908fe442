using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Queries on collections that accept a null collection.
/// </summary>
public static class CollectionExtensionMethods
{
    /// <summary>
    /// True for a null collection or one without elements (a string counts as its characters).
    /// </summary>
    public static bool IsNullOrEmpty<T>(this IEnumerable<T> collection)
    {
        return collection == null || !collection.Any();
    }

    /// <summary>
    /// An element picked with UnityEngine.Random, or the default for a null or empty collection.
    /// </summary>
    public static T GetRandomElement<T>(this IEnumerable<T> collection)
    {
        IList<T> list = collection as IList<T> ?? collection?.ToList();
        if (list == null || list.Count == 0)
        {
            return default;
        }
        return list[Random.Range(0, list.Count)];
    }
}
