using UnityEngine;

namespace PC
{
    /// <summary>
    /// A building the player can move to another place.
    /// </summary>
    public interface IPCMovableBuilding
    {
        PCBuilding Building { get; }
        bool IsDuringConstruction { get; }
        Vector3 VisualPosition { get; }
    }
}
