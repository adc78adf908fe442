/*
 * Raises one of two sound events whenever the building details view on the same object is shown.
 * One fires when the shown structure's content is a PCConstructionCommand; the other fires
 * otherwise, including when no structure is set. The subscription made in Awake is removed in
 * OnDestroy.
 */
using PC.WorldView;
using UnityEngine;
using VM;
using Zenject;

namespace PC.UI
{
    [RequireComponent(typeof(PCUIBuildingDetailsView))]
    public class PCUISoundOnBuildingViewShow : MonoBehaviour
    {
        [SerializeField] private VMEventVoid EventSoundOnViewShow;
        [SerializeField] private VMEventVoid EventSoundOnConstructionViewShow;

        private PCUIBuildingDetailsView View;
        
        private void Awake()
        {
            View = GetComponent<PCUIBuildingDetailsView>();
            View.EventViewShown += OnEventViewShow;
        }


        private void OnEventViewShow()
        {
            if (View.CurrentStructureInstance && View.CurrentStructureInstance.GetStructureContent() is PCConstructionCommand)
            {
                if (EventSoundOnConstructionViewShow != null)
                {
                    EventSoundOnConstructionViewShow.Invoke();
                }
            }
            else
            {
                if (EventSoundOnViewShow != null)
                {
                    EventSoundOnViewShow.Invoke();
                }
            }
        }


        private void OnDestroy()
        {
            View.EventViewShown -= OnEventViewShow;
            // References are cleared after unsubscribing, so this component holds nothing once
            // destroyed.
            View = null;

            EventSoundOnViewShow = null;
            EventSoundOnConstructionViewShow = null;
        }
    }
}
