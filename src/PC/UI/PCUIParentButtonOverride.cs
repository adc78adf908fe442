using UnityEngine;
using UnityEngine.EventSystems;

namespace PC.UI
{
    /// <summary>
    /// Swallows pointer down and up on this object, so they do not travel on to a parent's
    /// handlers.
    /// </summary>
    public class PCUIParentButtonOverride : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
    {
        public void OnPointerDown(PointerEventData eventData)
        {
            //** Ignore this event to use parents action instead
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            //** Ignore this event to use parents action instead
        }
    }
}
