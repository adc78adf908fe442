/*
 * Works like the load game view: a long UI cancel press closes any open popups, and with none open
 * hides the view and raises the pause menu event. BlockManualClose makes that press a no-op while
 * set, and Uninstall drops the subscription and references.
 */
using System.Collections.Generic;
using VM;
using Sirenix.OdinInspector;
using Rewired;
using UnityEngine;

namespace PC.UI
{
    public class PCUISaveGameController : PCUIViewExpanded
    {
        [FoldoutGroup("Properties", expanded: true), SerializeField]
        private List<GameObject> Popups = new List<GameObject>();
        
        [FoldoutGroup("Event Links"), SerializeField]
        private VMEventVoid EventOpenPauseMenu;
        
        private bool ManualCloseBlocked;

        #region IView

        public override void Show()
        {
            // Removing before adding keeps exactly one subscription across repeated Show calls.
            InputManager.EventUICancelLongPress -= OnCancelButtonDown;
            InputManager.EventUICancelLongPress += OnCancelButtonDown;
            
            base.Show();
        }

        public override void Hide()
        {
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

        /// <summary>
        /// Unsubscribes before nulling Popups, so a later cancel press cannot reach
        /// OnCancelButtonDown and iterate a null list.
        /// </summary>
        public override void Uninstall()
        {
            InputManager.EventUICancelLongPress -= OnCancelButtonDown;
            
            Popups = null;
            EventOpenPauseMenu = null;
            
            base.Uninstall();
        }

        #endregion

        public void BlockManualClose(bool state)
        {
            ManualCloseBlocked = state;
        }
        private void OnCancelButtonDown()
        {
            // While blocked, the press neither closes popups nor hides the view.
            if (ManualCloseBlocked) return;
            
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
