/*
 * Drives the main menu's settings window through this component's enabled state: enabling
 * initializes the window and listens for the pause-menu input, while disabling saves the settings
 * and unsubscribes. The pause input raises EventViewHidden only while this component is active.
 */
using Rewired;
using UnityEngine;
using UnityEngine.Events;
using Zenject;

namespace PC.UI
{
    public class PCUISettingsWindowControllerForMainMenu : MonoBehaviour
    {
        [SerializeField]
        private PCUISettingsWindowBase SettingsWindowBase;

        [Inject]
        private PCInput.IInputManager InputManager;

        [SerializeField]
        public UnityEvent EventViewHidden;

        public void OnEnable()
        {
            // Initialize runs on every enable, so the toggle sound map and the audio models are
            // rebuilt each time the menu opens.
            SettingsWindowBase.Initialize();
            InputManager.EventPauseMenu -= OnEventUICancelButtonDown;
            InputManager.EventPauseMenu += OnEventUICancelButtonDown;
        }

        private void OnDisable()
        {
            SettingsWindowBase.SaveSettings();
            InputManager.EventPauseMenu -= OnEventUICancelButtonDown;
        }

        private void OnEventUICancelButtonDown()
        {
            if (isActiveAndEnabled)
            {
                EventViewHidden?.Invoke();
            }
        }
    }
}
