using UnityEngine;

namespace PC.WorldView
{
    /// <summary>
    /// Marks a water effect in the world, which hiding the interface hides too.
    /// </summary>
    public class PCWaterObject : MonoBehaviour
    {
    }
}
