using UnityEngine;

namespace ModsToolkit
{
    /// <summary>
    /// A waypoint of an animation node with animations of its own: one played on the way to it
    /// and one played on arrival.
    /// </summary>
    public class ModStructureCitizenAnimationNodeCustomWaypoint : MonoBehaviour
    {
        public string WalkingToThisWaypointAnimationTriggerName;
        public string ArriveOnPlaceAnimationTriggerName;
    }
}
