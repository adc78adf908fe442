/*
 * Compares vectors exactly by component, or within NumberExtensionMethods.Tolerance by checking
 * squared length against squared tolerance, which needs no square root.
 */
using UnityEngine;

/// <summary>
/// Zero and equality tests of vectors: the exact ones compare components, the "almost" ones allow
/// <see cref="NumberExtensionMethods.Tolerance"/> of distance.
/// </summary>
public static class VectorExtensionMethods
{
    public static bool IsAlmostEqual(this Vector3 vector, Vector3 other)
    {
        // The test is strict, so a difference exactly Tolerance long counts as not equal.
        return (vector - other).sqrMagnitude < NumberExtensionMethods.Tolerance * NumberExtensionMethods.Tolerance;
    }

    public static bool IsAlmostZero(this Vector3 vector)
    {
        return vector.IsAlmostEqual(Vector3.zero);
    }

    public static bool IsNotAlmostZero(this Vector2 vector)
    {
        // Uses >=, the exact negation of the < test, so a length of exactly Tolerance is not
        // almost zero.
        return vector.sqrMagnitude >= NumberExtensionMethods.Tolerance * NumberExtensionMethods.Tolerance;
    }

    public static bool IsZero(this Vector3 vector)
    {
        // Exact float comparison: -0 counts as zero, while any rounding residue or NaN does not.
        return vector.x == 0f && vector.y == 0f && vector.z == 0f;
    }

    public static bool IsNotZero(this Vector3 vector)
    {
        return !vector.IsZero();
    }

    public static bool IsNotZero(this Vector2 vector)
    {
        return vector.x != 0f || vector.y != 0f;
    }

    public static bool IsNotZero(this Vector2Int vector)
    {
        return vector.x != 0 || vector.y != 0;
    }
}
