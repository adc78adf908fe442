using UnityEngine;

namespace PC.WorldView
{
    /// <summary>
    /// Represents a simple data container defining a line segment in 3D space.
    /// Used by environment-based renderers to calculate spacing, orientation, and scaling.
    /// </summary>
    public class PCLineVisualisation
    {
        /// <summary>
        /// The starting world-space coordinate of the line segment.
        /// </summary>
        public Vector3 Start;

        /// <summary>
        /// The ending world-space coordinate of the line segment.
        /// </summary>
        public Vector3 End;

        /// <summary>
        /// The primary color associated with this line visualization instance.
        /// </summary>
        public Color Color = new (1, 1, 1);
    }
}
