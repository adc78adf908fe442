// Stand-in for UnityEngine.Random (Unity engine), written for this project's stand-in engine.
using System;

namespace UnityEngine
{
    /// <summary>
    /// The shared random generator: InitState(seed) makes the numbers that follow repeatable.
    /// </summary>
    public static class Random
    {
        private static System.Random Generator = new System.Random();

        public static void InitState(int seed)
        {
            Generator = new System.Random(seed);
        }

        /// <summary>A number in 0..1, both ends included.</summary>
        public static float value => (float)(Generator.Next() / (double)(int.MaxValue - 1));

        /// <summary>A float in min..max, both ends included.</summary>
        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (maxInclusive - minInclusive) * value;

        /// <summary>An int from min up to but not including max; min when they are equal (and from max+1 to min when max is less).</summary>
        public static int Range(int minInclusive, int maxExclusive)
        {
            if (minInclusive < maxExclusive)
            {
                return (int)(minInclusive + (long)(Generator.NextDouble() * ((long)maxExclusive - minInclusive)));
            }
            if (minInclusive > maxExclusive)
            {
                return (int)(minInclusive - (long)(Generator.NextDouble() * ((long)minInclusive - maxExclusive)));
            }
            return minInclusive;
        }

        /// <summary>A point inside the circle of radius 1, evenly spread over its area.</summary>
        public static Vector2 insideUnitCircle
        {
            get
            {
                var angle = Generator.NextDouble() * 2.0 * Math.PI;
                var radius = Math.Sqrt(value);
                return new Vector2((float)(Math.Cos(angle) * radius), (float)(Math.Sin(angle) * radius));
            }
        }

        /// <summary>A point on the sphere of radius 1, evenly spread over its surface.</summary>
        public static Vector3 onUnitSphere
        {
            get
            {
                var z = Generator.NextDouble() * 2.0 - 1.0;
                var angle = Generator.NextDouble() * 2.0 * Math.PI;
                var ring = Math.Sqrt(1.0 - z * z);
                return new Vector3((float)(ring * Math.Cos(angle)), (float)(ring * Math.Sin(angle)), (float)z);
            }
        }

        /// <summary>A point inside the sphere of radius 1, evenly spread over its volume.</summary>
        public static Vector3 insideUnitSphere => onUnitSphere * (float)Math.Cbrt(value);

        /// <summary>An opaque colour with hue, saturation and value each drawn from its range.</summary>
        public static Color ColorHSV(float hueMin, float hueMax, float saturationMin, float saturationMax, float valueMin, float valueMax) =>
            Color.HSVToRGB(Mathf.Lerp(hueMin, hueMax, value), Mathf.Lerp(saturationMin, saturationMax, value), Mathf.Lerp(valueMin, valueMax, value));
    }
}
