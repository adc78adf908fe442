// Stand-in for UnityEngine.Collider (Unity engine), written for this project's stand-in engine.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// A shape that rays hit. The stand-in's physics knows a collider by its world box.
    /// </summary>
    public class Collider : Component
    {
        /// <summary>
        /// Every collider made, for the raycasts; destroyed ones are dropped as they are met.
        /// </summary>
        internal static readonly List<Collider> All = new List<Collider>();

        [SerializeField]
        private bool Enabled = true;

        protected Collider()
        {
            All.Add(this);
        }

        public bool enabled
        {
            get => Enabled;
            set => Enabled = value;
        }

        /// <summary>
        /// The world box around the shape.
        /// </summary>
        public Bounds bounds => WorldBounds.Of(transform, LocalBounds);

        /// <summary>
        /// The box around the shape, in its object's space.
        /// </summary>
        protected virtual Bounds LocalBounds => default;
    }
}
