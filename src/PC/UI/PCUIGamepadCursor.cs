/*
 * Shows the gamepad cursor object only while the active controller is a joystick, and follows
 * controller changes until the object is destroyed.
 */
using PC.PCInput;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace PC.UI
{
    public class PCUIGamepadCursor : MonoBehaviour
    {
        [Inject]
        private IInputManager InputManager;
    
        private void Awake()
        {
            // The event's bool goes straight to SetActive, and the next call matches the current
            // controller at startup.
            InputManager.EventActiveControllerChangedToJoystick += gameObject.SetActive;
            gameObject.SetActive(InputManager.IsJoystick);
        }

        private void OnDestroy()
        {
            InputManager.EventActiveControllerChangedToJoystick -= gameObject.SetActive;
        }
    }
}
