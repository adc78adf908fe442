using UnityEngine;

namespace PC.WorldView
{
    /// <summary>
    /// Marks where the camera starts on the map.
    /// </summary>
    public class PCMapSquareStartCameraHolder : MonoBehaviour
    {
    }
}
