/*
 * Raises serialized sound events for a Selectable's hover, unhover and click. Pointer enter and
 * exit raise the hover events directly; with a joystick, selection and deselection stand in for
 * them. Pointer clicks and submits both go through OnSubmit, which picks the clicked or the
 * not-interactable event from the Selectable's current state.
 */
using JetBrains.Annotations;
using PC.Audio;
using PC.PCInput;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;
using UnityEngine.UI;
using VM;
using Zenject;

namespace PC.UI
{
    [RequireComponent(typeof(Selectable))]
    public class PCUISelectableWithSound : MonoBehaviour,
        IPointerEnterHandler,
        IPointerExitHandler,
        IPointerClickHandler,
        ISelectHandler,
        IDeselectHandler,
        ISubmitHandler
    {
        [Inject] private IInputManager InputManager;

        [SerializeField] [FormerlySerializedAs("EventSelectableHoveredOver")]
        private VMEventVoid EventSelectablePointerEnter;

        [SerializeField] private VMEventVoid EventSelectablePointerExit;
        [SerializeField] [CanBeNull] private VMEventVoid EventSelectableClicked;
        [SerializeField] private VMEventVoid EventSelectableNotInteractableClicked;

        /// <summary>
        /// When set, hover and unhover events fire only while the Selectable is interactable;
        /// clicks are not affected.
        /// </summary>
        [SerializeField] private bool PlayHoverSoundsOnlyWhenInteractable;

        private Selectable Selectable;


        private void Awake()
        {
            Selectable = GetComponent<Selectable>();
            
            // Falls back to a scene search when injection supplied no input manager.
            if (InputManager == null)
                InputManager = FindObjectOfType<PCInputManager>();
        }


        #region [API] Events Interface

        public void OnPointerEnter(PointerEventData pointerEventData)
        {
            InvokeEventSelectablePointerEnter();
        }


        public void OnPointerExit(PointerEventData pointerEventData)
        {
            InvokeEventSelectablePointerExit();
        }


        public void OnPointerClick(PointerEventData pointerEventData)
        {
            OnSubmit(pointerEventData);
        }


        public void OnSelect(BaseEventData eventData)
        {
            // With a non-joystick device, selection raises nothing here; pointer enter covers
            // hover.
            if (!InputManager.IsJoystick) return;

            InvokeEventSelectablePointerEnter();
        }

        /// <summary>
        /// Public, so it can be called from outside under the same interactable gate.
        /// </summary>
        public void InvokeEventSelectablePointerEnter()
        {
            if (!PlayHoverSoundsOnlyWhenInteractable || Selectable.IsInteractable())
            {
                if (EventSelectablePointerEnter != null) EventSelectablePointerEnter.Invoke();
            }
        }


        public void OnDeselect(BaseEventData eventData)
        {
            if (!InputManager.IsJoystick) return;

            InvokeEventSelectablePointerExit();
        }

        private void InvokeEventSelectablePointerExit()
        {
            if (!PlayHoverSoundsOnlyWhenInteractable || Selectable.IsInteractable())
            {
                if (EventSelectablePointerExit != null) EventSelectablePointerExit.Invoke();
            }
        }


        public void OnSubmit(BaseEventData eventData)
        {
            // An interactable control with no clicked event assigned raises nothing; the
            // not-interactable event fires only when the control cannot be interacted with.
            if (Selectable.IsInteractable() && EventSelectableClicked != null)
            {
                EventSelectableClicked.Invoke();
            }
            else if (!Selectable.IsInteractable() && EventSelectableNotInteractableClicked != null)
            {
                EventSelectableNotInteractableClicked.Invoke();
            }
        }

        #endregion
    }
}
