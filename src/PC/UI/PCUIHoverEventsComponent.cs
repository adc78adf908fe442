/*
 * Forwards pointer enter and exit over this UI object to UnityEvents set in the inspector, and
 * TestHover logs the object's name with a given message.
 */
namespace PC.UI
{
    using UnityEngine;
    using UnityEngine.Events;
    using UnityEngine.EventSystems;
 
    public class PCUIHoverEventsComponent : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        public UnityEvent EventHoverEnter;
        public UnityEvent EventHoverExit;
        
        public void OnPointerEnter(PointerEventData eventData)
        {
            // The null check skips an unassigned event.
            EventHoverEnter?.Invoke();
        }
 
        public void OnPointerExit(PointerEventData eventData)
        {
            EventHoverExit?.Invoke();
        }
        public void TestHover(string test)
        {
            Debug.Log("PCUIHoverEventsComponent " + gameObject.name + " with message: " + test);
        }
    }
}
