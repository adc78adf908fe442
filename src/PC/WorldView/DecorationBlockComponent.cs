using UnityEngine;

namespace PC.WorldView
{
    /// <summary>
    /// A decoration the map or the player places; taken away with its object.
    /// </summary>
    public class DecorationBlockComponent : MonoBehaviour
    {
    }
}
