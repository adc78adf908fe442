// Stand-in for UnityEngine.LineRenderer (Unity engine), written for this project's stand-in engine.
using System;

namespace UnityEngine
{
    /// <summary>
    /// A line through a list of points, coloured from its start to its end.
    /// </summary>
    public class LineRenderer : Renderer
    {
        [SerializeField]
        private Vector3[] Positions = Array.Empty<Vector3>();

        [SerializeField]
        private Color StartColor = Color.white;

        [SerializeField]
        private Color EndColor = Color.white;

        /// <summary>
        /// The number of points; growing adds points at the origin, shrinking drops the last ones.
        /// </summary>
        public int positionCount
        {
            get => Positions.Length;
            set => Array.Resize(ref Positions, Math.Max(0, value));
        }

        public Color startColor
        {
            get => StartColor;
            set => StartColor = value;
        }

        public Color endColor
        {
            get => EndColor;
            set => EndColor = value;
        }

        /// <summary>
        /// Sets the first points from the array, as many as both hold.
        /// </summary>
        public void SetPositions(Vector3[] positions) => Array.Copy(positions, Positions, Math.Min(positions.Length, Positions.Length));

        public Vector3 GetPosition(int index) => Positions[index];
    }
}
