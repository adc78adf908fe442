// Stand-in for LeanTween's LTSpline (Dented Pixel): a Catmull-Rom spline through points. Written for
// this project's stand-in engine.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A smooth curve through the given points; the first and the last point only steer the curve's
/// ends. The curve is held as points taken along it at small steps.
/// </summary>
public class LTSpline
{
    /// <summary>
    /// Points taken along each piece of the curve between two of the points it passes through.
    /// </summary>
    private const int StepsPerSegment = 20;

    /// <summary>
    /// The points along the curve, from its start to its end.
    /// </summary>
    public Vector3[] ptsAdj;

    public int ptsAdjLength;

    public LTSpline(params Vector3[] pts)
    {
        var points = new List<Vector3>();
        for (int i = 1; i < pts.Length - 2; i++)
        {
            for (int step = 0; step < StepsPerSegment; step++)
            {
                points.Add(Interpolate(pts[i - 1], pts[i], pts[i + 1], pts[i + 2], step / (float)StepsPerSegment));
            }
        }
        if (pts.Length >= 3)
        {
            points.Add(pts[pts.Length - 2]);
        }
        ptsAdj = points.ToArray();
        ptsAdjLength = ptsAdj.Length;
    }

    private static Vector3 Interpolate(Vector3 a, Vector3 b, Vector3 c, Vector3 d, float t)
    {
        float t2 = t * t;
        float t3 = t2 * t;
        return 0.5f * (2f * b + (c - a) * t + (2f * a - 5f * b + 4f * c - d) * t2 + (3f * b - a - 3f * c + d) * t3);
    }
}
