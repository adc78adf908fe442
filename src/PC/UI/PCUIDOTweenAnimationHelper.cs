/*
 * Adds two inspector-wired UnityEvents to the object-state event raiser, with public methods that
 * fire them, so animation start and reset can be triggered from other events or code.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace PC.UI
{
    public class PCUIDOTweenAnimationHelper : PCUIRaiseEventsOnObjectStateChanged
    {
        public UnityEvent EventAnimationStart;

        public UnityEvent EventAnimationReset;

        public void InvokeEventAnimationStart()
        {
            EventAnimationStart?.Invoke();
        }

        public void InvokeEventAnimationReset()
        {
            EventAnimationReset?.Invoke();
        }
    }
}
