using UnityEngine;
using UnityEngine.Events;

namespace VM
{
    /// <summary>
    /// Forwards each raise of an event asset to a UnityEvent while the component is enabled.
    /// </summary>
    public class VMEventOneParameterListener<T, TEvent, TUnityEvent> : MonoBehaviour
        where TEvent : VMEventOneParameter<T>
        where TUnityEvent : UnityEvent<T>
    {
        [SerializeField] private TEvent GameEvent;
        [SerializeField] private TUnityEvent Response;

        private void OnEnable()
        {
            if (GameEvent)
            {
                GameEvent.Event += OnEventRaised;
            }
        }

        private void OnDisable()
        {
            if (GameEvent)
            {
                GameEvent.Event -= OnEventRaised;
            }
        }

        private void OnEventRaised(T value)
        {
            Response?.Invoke(value);
        }
    }
}
