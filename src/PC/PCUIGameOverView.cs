/*
 * Shows this view when the game manager raises its game-over event, and hides the default tooltip
 * if a UI controller instance exists. Initialize must be called to bind the handler, and OnDestroy
 * unbinds it before base cleanup.
 */
using PC.UI;
using Zenject;
using UnityEngine;

namespace PC
{
    public class PCUIGameOverView : PCUIViewExpanded
    {
        [Inject] private IGameManager GameManager;

        public void Initialize()
        {            
            GameManager.EventGameOver += HandleGameOverEvent;
        }

        void HandleGameOverEvent()
        {
            Show();
            PCUIController.Instance?.HideDefaultTooltip();
        }

        public void UnbindFromEvents()
        {
            GameManager.EventGameOver -= HandleGameOverEvent;
        }

        protected override void OnDestroy()
        {
            UnbindFromEvents();
            base.OnDestroy();
        }
    }
}
