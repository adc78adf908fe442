using UnityEngine;
using UnityEngine.Events;

namespace VM
{
    /// <summary>
    /// Calls its response each time the event asset is raised, while enabled.
    /// </summary>
    public class VMEventVoidListener : MonoBehaviour
    {
        [SerializeField] private VMEventVoid GameEvent;
        [SerializeField] private UnityEvent Response;

        private void OnEnable()
        {
            if (GameEvent) GameEvent.Event += Response.Invoke;
        }

        private void OnDisable()
        {
            if (GameEvent) GameEvent.Event -= Response.Invoke;
        }
    }
}
