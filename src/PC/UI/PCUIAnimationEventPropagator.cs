/*
 * Relays two parameterless calls, such as animation events on this object, to inspector-configured
 * UnityEvents; an unset event is skipped.
 */
using UnityEngine;
using UnityEngine.Events;

namespace PC.UI
{
    public class PCUIAnimationEventPropagator : MonoBehaviour
    {
        public UnityEvent EventAnimationEvent;
        public UnityEvent EventAnimationFinishedEvent;

        public void OnAnimationEvent()
        {
            EventAnimationEvent?.Invoke();
        }

        public void OnAnimationFinishedEvent()
        {
            EventAnimationFinishedEvent?.Invoke();
        }
    }
}
