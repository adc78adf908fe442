// Stand-in for UnityEngine.UI.GraphicRaycaster (Unity engine), written for this project's stand-in
// engine.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// Lets the event system's pointer raycasts hit the graphics of its canvas while it is enabled
    /// (see <see cref="EventSystem.RaycastAll"/>).
    /// </summary>
    [RequireComponent(typeof(Canvas))]
    public class GraphicRaycaster : UIBehaviour
    {
    }
}
