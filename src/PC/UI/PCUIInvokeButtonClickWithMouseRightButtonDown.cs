/*
 * On every frame in which the injected input manager reports the right mouse button down, runs the
 * assigned button's onClick listeners and, when a PCUISelectableWithSound is set, calls its
 * OnPointerClick with null event data.
 */
using PC.PCInput;
using PC.UI.Audio;
using UnityEngine;
using Zenject;

namespace PC.UI
{
    public class PCUIInvokeButtonClickWithMouseRightButtonDown : MonoBehaviour
    {
        [Inject] protected IInputManager InputManager;
        [SerializeField] private UnityEngine.UI.Button ButtonToInvoke;
        [SerializeField] private PCUISelectableWithSound SelectableWithSound;
        private void Update()
        {
            if (InputManager.IsMouseRightButtonDown)
            {
                TriggerButtonClick();
            }
        }

        private void TriggerButtonClick()
        {
            ButtonToInvoke.onClick.Invoke();
            if (SelectableWithSound != null)
            {
                SelectableWithSound.OnPointerClick(null);
            }
        }
    }
}
