using UnityEngine;

namespace PC
{
    /// <summary>
    /// Provider to get a transform which can be used to query this object's position in world space.
    /// </summary>
    public interface IWorldPointForUIProvider
    {
        /// <summary>
        /// The returned transform is read for its world position, so it should follow the object as
        /// it moves.
        /// </summary>
        Transform ProvideWorldPointForUI();
    }
}
