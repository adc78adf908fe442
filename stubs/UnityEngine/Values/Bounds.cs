// Stand-in for UnityEngine.Bounds (Unity engine), written for this project's stand-in engine.
using System;
using System.Globalization;

namespace UnityEngine
{
    /// <summary>
    /// An axis-aligned box given by its center and extents (half its size).
    /// </summary>
    [Serializable]
    public struct Bounds
    {
        private Vector3 Center;
        private Vector3 Extents;

        public Bounds(Vector3 center, Vector3 size)
        {
            Center = center;
            Extents = size * 0.5f;
        }

        public Vector3 center
        {
            get => Center;
            set => Center = value;
        }

        public Vector3 extents
        {
            get => Extents;
            set => Extents = value;
        }

        public Vector3 size
        {
            get => Extents * 2f;
            set => Extents = value * 0.5f;
        }

        /// <summary>The lowest corner; setting it keeps max where it is.</summary>
        public Vector3 min
        {
            get => Center - Extents;
            set => SetMinMax(value, max);
        }

        /// <summary>The highest corner; setting it keeps min where it is.</summary>
        public Vector3 max
        {
            get => Center + Extents;
            set => SetMinMax(min, value);
        }

        public void SetMinMax(Vector3 min, Vector3 max)
        {
            Extents = (max - min) * 0.5f;
            Center = min + Extents;
        }

        /// <summary>Grows the box to take in the point.</summary>
        public void Encapsulate(Vector3 point)
        {
            var low = min;
            var high = max;
            SetMinMax(new Vector3(Math.Min(low.x, point.x), Math.Min(low.y, point.y), Math.Min(low.z, point.z)),
                new Vector3(Math.Max(high.x, point.x), Math.Max(high.y, point.y), Math.Max(high.z, point.z)));
        }

        /// <summary>Grows the box to take in the other box.</summary>
        public void Encapsulate(Bounds bounds)
        {
            Encapsulate(bounds.Center - bounds.Extents);
            Encapsulate(bounds.Center + bounds.Extents);
        }

        /// <summary>
        /// Whether the ray meets the box. distance is how far along the ray it enters the box:
        /// negative when the ray starts inside, as Unity gives it.
        /// </summary>
        public bool IntersectRay(Ray ray, out float distance)
        {
            var enter = double.NegativeInfinity;
            var exit = double.PositiveInfinity;
            var low = min;
            var high = max;
            for (var axis = 0; axis < 3; axis++)
            {
                double origin = ray.origin[axis];
                double direction = ray.direction[axis];
                if (Math.Abs(direction) < 1E-12)
                {
                    if (origin < low[axis] || origin > high[axis])
                    {
                        distance = 0f;
                        return false;
                    }
                    continue;
                }
                var t1 = (low[axis] - origin) / direction;
                var t2 = (high[axis] - origin) / direction;
                enter = Math.Max(enter, Math.Min(t1, t2));
                exit = Math.Min(exit, Math.Max(t1, t2));
            }
            if (exit < enter || exit < 0)
            {
                distance = 0f;
                return false;
            }
            distance = (float)enter;
            return true;
        }

        public override string ToString() =>
            string.Format(CultureInfo.InvariantCulture, "Center: {0}, Extents: {1}", Center, Extents);
    }
}
