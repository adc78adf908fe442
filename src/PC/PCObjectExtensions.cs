using System;

namespace PC
{
    /// <summary>
    /// Null tests that also see destroyed Unity objects, which compare equal to null only through
    /// UnityEngine.Object's own operators.
    /// </summary>
    public static class PCObjectExtensions
    {
        /// <summary>
        /// True for null and for a destroyed Unity object.
        /// </summary>
        public static bool SafeIsUnityNull(this object obj)
        {
            return obj == null || obj is UnityEngine.Object unityObject && unityObject == null;
        }

        /// <summary>
        /// Runs <paramref name="action"/> with the object when there is one, that is when it is
        /// neither null nor destroyed.
        /// </summary>
        public static void IfIs<T>(this T obj, Action<T> action)
        {
            if (!obj.SafeIsUnityNull())
            {
                action(obj);
            }
        }
    }
}
