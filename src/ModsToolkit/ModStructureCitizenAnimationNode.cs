using System.Collections.Generic;
using UnityEngine;

namespace ModsToolkit
{
    /// <summary>
    /// A place in a building where one citizen plays an animation, with the waypoints it walks
    /// between and the props it uses there. One citizen occupies it at a time.
    /// </summary>
    public class ModStructureCitizenAnimationNode : MonoBehaviour
    {
        public string AnimationTriggerName;
        public bool AllowYPositionChanges;
        public float MovementSpeedMultiplier = 1f;

        /// <summary>
        /// Waypoints walked in order; with none, the citizen stays at the node itself.
        /// </summary>
        public List<Transform> MovementWaypoints = new List<Transform>();

        public List<GameObject> BuildingPropsToDeactivate = new List<GameObject>();
        public List<string> CitizenPropNames = new List<string>();
        public Animator IndependentProp;
        public bool ShouldIndependentPropMoveWithCitizen;

        /// <summary>
        /// A node that citizens are not sent to.
        /// </summary>
        public bool ShouldBeIgnored;

        public bool IsAvailable { get; private set; } = true;

        public void Occupy() => IsAvailable = false;

        public void Free() => IsAvailable = true;

        public bool HasMovementWaypoints() => MovementWaypoints.Count > 0;

        /// <summary>
        /// The waypoint after <paramref name="currentWaypoint"/> (the first one after none or the
        /// last), a random one when <paramref name="random"/> is set, or the node itself without waypoints.
        /// </summary>
        public Transform GetNextWaypoint(Transform currentWaypoint, bool random = false)
        {
            if (!HasMovementWaypoints())
            {
                return transform;
            }
            int index = random ? Random.Range(0, MovementWaypoints.Count) : MovementWaypoints.IndexOf(currentWaypoint) + 1;
            return MovementWaypoints[index % MovementWaypoints.Count];
        }
    }
}
