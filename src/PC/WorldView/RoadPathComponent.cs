using UnityEngine;

namespace PC.WorldView
{
    /// <summary>
    /// A road the map places, made of the road pieces (structure blocks) under it.
    /// </summary>
    public class RoadPathComponent : MonoBehaviour
    {
    }
}
