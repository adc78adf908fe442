/*
 * Wraps the shared settings window in a view that opens only for the audio settings request and
 * closes on a long press of UI cancel. Hiding saves the settings first, and cancelling also raises
 * the event that reopens the pause menu.
 */
using Rewired;
using UnityEngine;
using UnityEngine.Events;
using VM;
using Zenject;

namespace PC.UI
{
    public class PCUISettingsWindowController : PCUIViewExpanded
    {
        [SerializeField]
        private PCUISettingsWindowBase SettingsWindowBase;

        [SerializeField]
        private VMEventVoid EventOpenPauseMenu;

        public void Initialize()
        {
            SettingsWindowBase.Initialize();
        }

        public void HandleOpenSettingsEvent(ESettingsWindowType settingsToShow)
        {
            if (settingsToShow == ESettingsWindowType.AudioSettings)
            {
                Show();
            }
        }

        public override void Show()
        {
            base.Show();

            InputManager.EventUICancelLongPress -= OnCancelButtonDown;
            // Removing the handler before adding it keeps a single subscription when Show is
            // called repeatedly.
            InputManager.EventUICancelLongPress += OnCancelButtonDown;
        }

        public override void Hide()
        {
            // The IsShown guard saves settings once per shown window, and repeated Hide calls do
            // nothing.
            if (IsShown)
            {
                SettingsWindowBase.SaveSettings();
                base.Hide();
                InputManager.EventUICancelLongPress -= OnCancelButtonDown;
            }

        }

        private void OnCancelButtonDown()
        {
            Hide();
            EventOpenPauseMenu.Invoke();
        }

        public override void Uninstall()
        {
            SettingsWindowBase = null;

            EventOpenPauseMenu = null;

            InputManager.EventUICancelLongPress -= OnCancelButtonDown;

            base.Uninstall();
        }
    }
}
