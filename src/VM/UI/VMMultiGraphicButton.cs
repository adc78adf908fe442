using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace VM.UI
{
    /// <summary>
    /// A button that tints several graphics with its state (normal, hovered, pressed, selected,
    /// disabled) and reports changes of interactability.
    /// </summary>
    public class VMMultiGraphicButton : Button
    {
        public VMMultiGraphicTarget[] AdditionalTargetGraphics = new VMMultiGraphicTarget[0];
        [SerializeField] private float FadeDuration = 0.1f;

        /// <summary>
        /// Raised with the new interactability when it changes.
        /// </summary>
        public event Action<bool> EventChangeInteractibility;

        private bool IsHover;
        private bool IsPointerDown;
        private bool HasSelection;
        private VMSelectionState LastState;
        private bool LastInteractable = true;

        private VMSelectionState State =>
            !IsInteractable() ? VMSelectionState.Disabled
            : IsPointerDown ? VMSelectionState.Pressed
            : HasSelection ? VMSelectionState.Selected
            : IsHover ? VMSelectionState.Highlighted
            : VMSelectionState.Normal;

        private void Refresh(bool instant)
        {
            LastState = State;
            foreach (var target in AdditionalTargetGraphics)
            {
                target.SetState(LastState, false, instant, FadeDuration);
            }
        }

        private void Update()
        {
            foreach (var target in AdditionalTargetGraphics)
            {
                target.UpdateFade(Time.unscaledDeltaTime);
            }
            UpdateState();
        }

        private void UpdateState()
        {
            bool interactable = IsInteractable();
            if (interactable != LastInteractable)
            {
                LastInteractable = interactable;
                EventChangeInteractibility?.Invoke(interactable);
            }
            if (State != LastState)
            {
                Refresh(false);
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            Refresh(true);
        }

        protected override void OnDisable()
        {
            IsHover = false;
            IsPointerDown = false;
            HasSelection = false;
            base.OnDisable();
        }

        public override void OnPointerEnter(PointerEventData eventData)
        {
            base.OnPointerEnter(eventData);
            IsHover = true;
            UpdateState();
        }

        public override void OnPointerExit(PointerEventData eventData)
        {
            base.OnPointerExit(eventData);
            IsHover = false;
            UpdateState();
        }

        public override void OnPointerDown(PointerEventData eventData)
        {
            base.OnPointerDown(eventData);
            IsPointerDown = eventData.button == PointerEventData.InputButton.Left;
            UpdateState();
        }

        public override void OnPointerUp(PointerEventData eventData)
        {
            base.OnPointerUp(eventData);
            IsPointerDown = false;
            UpdateState();
        }

        public override void OnSelect(BaseEventData eventData)
        {
            base.OnSelect(eventData);
            HasSelection = true;
            UpdateState();
        }

        public override void OnDeselect(BaseEventData eventData)
        {
            base.OnDeselect(eventData);
            HasSelection = false;
            UpdateState();
        }
    }
}
