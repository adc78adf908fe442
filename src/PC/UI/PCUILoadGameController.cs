/*
 * Shows the load game view and closes it on a long press of UI cancel: open popups are closed
 * first, and only a press with none open hides the view and raises the event that opens the pause
 * menu.
 */
using System.Collections.Generic;
using VM;
using Sirenix.OdinInspector;
using Rewired;
using UnityEngine;

namespace PC.UI
{
    public class PCUILoadGameController : PCUIViewExpanded
    {
        [FoldoutGroup("Properties", expanded: true), SerializeField]
        private List<GameObject> Popups = new List<GameObject>();
        
        [FoldoutGroup("Event Links"), SerializeField]
        private VMEventVoid EventOpenPauseMenu;

        #region IView

        /// <summary>
        /// Removing before adding keeps a single handler registered even if Show runs while already
        /// shown.
        /// </summary>
        public override void Show()
        {
            InputManager.EventUICancelLongPress -= OnCancelButtonDown;
            InputManager.EventUICancelLongPress += OnCancelButtonDown;
            
            base.Show();
        }

        #endregion

        public void HandleOpenLoadGameMenu()
        {
            Show();
        }

        public override void Hide()
        {
            // Does nothing unless shown; otherwise closes every popup, hides, and drops the cancel
            // subscription.
            if (IsShown)
            {
                foreach (var popup in Popups)
                {
                    if (popup.activeSelf) popup.SetActive(false);
                }
                
                base.Hide();
                InputManager.EventUICancelLongPress -= OnCancelButtonDown;
            }
        }

        private void OnCancelButtonDown()
        {
            bool anyActive = false;
            
            foreach (var popup in Popups)
            {
                if (!popup.activeSelf) continue;
                popup.SetActive(false);
                anyActive = true;
            }

            if (anyActive) return;
            
            Hide();
            EventOpenPauseMenu.Invoke();
        }
    }
}
