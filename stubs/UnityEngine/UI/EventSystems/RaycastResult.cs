// Stand-in for UnityEngine.EventSystems.RaycastResult (Unity engine), written for this project's
// stand-in engine.
namespace UnityEngine.EventSystems
{
    /// <summary>
    /// A hit of a pointer raycast: the object of the graphic hit.
    /// </summary>
    public struct RaycastResult
    {
        public GameObject gameObject { get; set; }

        public override string ToString() => gameObject == null ? "No hit" : $"Name: {gameObject.name}";
    }
}
