/*
 * Relays Unity's OnEnable and OnDisable callbacks to UnityEvents assigned in the inspector,
 * skipping any that are null.
 */
using UnityEngine;
using UnityEngine.Events;

public class GameObjectEvents : MonoBehaviour
{
    public UnityEvent OnEnabledEvent;
    public UnityEvent OnDisabledEvent;

    private void OnEnable()
    {
        OnEnabledEvent?.Invoke();
    }

    private void OnDisable()
    {
        OnDisabledEvent?.Invoke();
    }
}
