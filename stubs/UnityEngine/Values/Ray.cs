// Stand-in for UnityEngine.Ray (Unity engine), written for this project's stand-in engine.
using System;
using System.Globalization;

namespace UnityEngine
{
    /// <summary>
    /// A half-line from origin along a direction that is always kept of length 1.
    /// </summary>
    [Serializable]
    public struct Ray
    {
        private Vector3 Origin;
        private Vector3 Direction;

        public Ray(Vector3 origin, Vector3 direction)
        {
            Origin = origin;
            Direction = direction.normalized;
        }

        public Vector3 origin
        {
            get => Origin;
            set => Origin = value;
        }

        public Vector3 direction
        {
            get => Direction;
            set => Direction = value.normalized;
        }

        public Vector3 GetPoint(float distance) => Origin + Direction * distance;

        public override string ToString() =>
            string.Format(CultureInfo.InvariantCulture, "Origin: {0}, Dir: {1}", Origin, Direction);
    }
}
