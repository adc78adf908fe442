/// <summary>
/// Comparisons and formatting of plain numbers.
/// </summary>
public static class NumberExtensionMethods
{
    /// <summary>
    /// The largest difference at which two values still count as equal.
    /// </summary>
    public const float Tolerance = 0.0001f;

    public static bool IsAlmostEqual(this float value, float other)
    {
        return System.Math.Abs(value - other) < Tolerance;
    }

    public static bool IsAlmostZero(this float value)
    {
        return value.IsAlmostEqual(0f);
    }

    /// <summary>
    /// True when every bit of <paramref name="flag"/> is set in <paramref name="value"/>.
    /// </summary>
    public static bool HasFlag(this int value, int flag)
    {
        return (value & flag) == flag;
    }

    /// <summary>
    /// An amount out of a capacity, e.g. "12/50".
    /// </summary>
    public static string ToCapacityString(this int amount, int capacity)
    {
        return $"{amount}/{capacity}";
    }
}
