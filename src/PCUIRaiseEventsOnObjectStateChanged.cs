/*
 * Forwards this component's enable and disable to two inspector events. When
 * InvokeOnEnableOneFrameDelayed is set, the enable event is deferred by one frame through a
 * coroutine.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

public class PCUIRaiseEventsOnObjectStateChanged : MonoBehaviour
{
    public UnityEvent EventOnEnable;
    public UnityEvent EventOnDisable;

    [SerializeField] private bool InvokeOnEnableOneFrameDelayed = false;

    private void OnEnable()
    {
        if (InvokeOnEnableOneFrameDelayed)
        {
            StartCoroutine(InvokeOnEnableDelayed());
        }
        else
        {
            InvokeOnEnable();
        }
    }

    private void OnDisable()
    {
        EventOnDisable?.Invoke();
    }

    private IEnumerator InvokeOnEnableDelayed()
    {
        // Resumes on the next frame. If the GameObject is deactivated before then, Unity stops the
        // coroutine, so the enable event is skipped.
        yield return null;
        
        this.InvokeOnEnable();
    }

    private void InvokeOnEnable()
    {
        EventOnEnable?.Invoke();
    }
}
