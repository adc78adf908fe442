namespace PC.UI
{
    using System.Collections.Generic;
    using UnityEngine;
    using UnityEngine.Events;

    /// <summary>
    /// Forwards show and hide events from any listed panel as one pair of UnityEvents.
    /// </summary>
    public class PCUIInfoPanelPositionController : MonoBehaviour
    {
        /// <summary>
        /// Event is generated when any of the info panels is shown.
        /// </summary>
        [SerializeField]
        private UnityEvent EventInfoPanelShown;

        /// <summary>
        /// Event is generated when any of the info panels is hidden.
        /// </summary>
        [SerializeField]
        private UnityEvent EventInfoPanelHidden;

        /// <summary>
        /// List of PCUIView items.
        /// </summary>
        [SerializeField]
        private List<PCUIView> InfoPanelsList;

        // Methods Unity

        private void OnEnable()
        {
            // Subscribes on enable and unsubscribes on disable, so no handlers are left on the
            // panels while this component is off.
            foreach (PCUIView vmView in InfoPanelsList)
            {
                vmView.EventViewShown += EventViewEnabledHandler;
                vmView.EventViewHidden += EventViewDisabledHandler;
            }
        }

        private void OnDisable()
        {
            foreach (PCUIView vmView in InfoPanelsList)
            {
                vmView.EventViewShown -= EventViewEnabledHandler;
                vmView.EventViewHidden -= EventViewDisabledHandler;
            }
        }

        // Private and shared methods

        private void EventViewEnabledHandler()
        {
            EventInfoPanelShown?.Invoke();
        }

        private void EventViewDisabledHandler()
        {
            // Hide events are dropped while the game reloads or quits, so listeners do not react
            // to panels being torn down.
            if (PCGameController.gameReloadingOrQuitting)
            {
                return;
            }

            EventInfoPanelHidden?.Invoke();
        }
    }
}
