using UnityEngine;

/// <summary>
/// Geometry of points, lines and planes in space.
/// </summary>
public static class Math3d
{
    /// <summary>
    /// The point of the line through <paramref name="linePoint"/> along the unit vector
    /// <paramref name="lineVec"/> that is nearest to <paramref name="point"/>.
    /// </summary>
    public static Vector3 ProjectPointOnLine(Vector3 linePoint, Vector3 lineVec, Vector3 point)
    {
        return linePoint + lineVec * Vector3.Dot(point - linePoint, lineVec);
    }

    /// <summary>
    /// Where a point of the segment's line lies: 0 on the segment, 1 beyond its first end, 2 beyond
    /// its second end.
    /// </summary>
    public static int PointOnWhichSideOfLineSegment(Vector3 linePoint1, Vector3 linePoint2, Vector3 point)
    {
        Vector3 lineVec = linePoint2 - linePoint1;
        Vector3 pointVec = point - linePoint1;
        if (Vector3.Dot(pointVec, lineVec) < 0f)
        {
            return 1;
        }

        return pointVec.magnitude <= lineVec.magnitude ? 0 : 2;
    }

    /// <summary>
    /// Where the line through <paramref name="linePoint"/> along <paramref name="lineVec"/> meets the
    /// plane through <paramref name="planePoint"/> with the normal <paramref name="planeNormal"/>;
    /// false, leaving <paramref name="intersection"/> as it was, when they are parallel.
    /// </summary>
    public static bool LinePlaneIntersection(ref Vector3 intersection, Vector3 linePoint, Vector3 lineVec, Vector3 planeNormal, Vector3 planePoint)
    {
        float denominator = Vector3.Dot(lineVec, planeNormal);
        if (Mathf.Approximately(denominator, 0f))
        {
            return false;
        }

        float length = Vector3.Dot(planePoint - linePoint, planeNormal) / denominator;
        intersection = linePoint + lineVec * length;
        return true;
    }
}
