using System;

namespace PC
{
    /// <summary>
    /// The values of an enum, read once and shared, in the order of their numbers.
    /// </summary>
    public static class EnumHelpers<T> where T : struct, Enum
    {
        private static readonly T[] Values = (T[])Enum.GetValues(typeof(T));

        /// <summary>
        /// The shared array of all the values; callers read it and don't change it.
        /// </summary>
        public static T[] GetValues() => Values;
    }
}
