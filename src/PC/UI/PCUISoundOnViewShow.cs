/*
 * Raises a serialized sound event each time the PCUIView on the same object is shown, by
 * subscribing to its shown event in Awake; an unassigned event is skipped.
 */
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using VM;
using Zenject;

namespace PC.UI 
{
    [RequireComponent(typeof(PCUIView))]
    public class PCUISoundOnViewShow : MonoBehaviour
    {
        [SerializeField] [FormerlySerializedAs("EventSoundOnViewEnable")]
        private VMEventVoid EventSoundOnViewShow;

        private PCUIView View;
        
        private void Awake()
        {
            View = GetComponent<PCUIView>();
            View.EventViewShown += OnEventViewShow;
        }


        private void OnEventViewShow()
        {
            if (EventSoundOnViewShow != null)
            {
                EventSoundOnViewShow.Invoke();
            }
        }
    }
}
