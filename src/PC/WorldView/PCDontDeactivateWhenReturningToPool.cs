using UnityEngine;

namespace PC.WorldView
{
    //pool causes container to be disabled whenever we return it to pool. this prevents container being disabled by pool system
    
    /// <summary>
    /// A custom component used to bypass object pooling systems that automatically disable GameObjects
    /// when they are returned to a pool. By manually translating the transform along the Y-axis,
    /// this prevents the underlying pooling mechanism from triggering a state deactivation.
    /// </summary>
    public class PCDontDeactivateWhenReturningToPool : MonoBehaviour
    {
        /// <summary>
        /// Event callback invoked when this object is returned to a pooling manager.
        /// Shifts the transform outside the standard pool coordinate plane to prevent implicit deactivation.
        /// </summary>
        public void OnReturnToPool()
        {
            // Only a container above ground is moved down. Returning it to the pool twice
            // therefore does not push it down twice.
            if (transform.position.y > 0)
                transform.Translate(0, -1000, 0, Space.World);
        }

        /// <summary>
        /// Event callback invoked when this object is retrieved from a pooling manager.
        /// Restores the transform back to its active coordinate plane.
        /// </summary>
        public void OnGetFromPool()
        {
            // Moves the container back up by the same 1000 units, and only if it is currently
            // below ground.
            if (transform.position.y < 0)
                transform.Translate(0, 1000, 0, Space.World);
        }
    }
}
