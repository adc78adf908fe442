using System;
using UnityEngine;
using UnityEngine.UI;

namespace VM.UI
{
    /// <summary>
    /// A toggle that tints several graphics with its state (normal, hovered, pressed, selected,
    /// disabled) and with whether it is on, and reports changes of state and of interactability.
    /// </summary>
    public class VMMultiGraphicToggle : Toggle
    {
        public VMMultiGraphicTarget[] AdditionalTargetGraphics = new VMMultiGraphicTarget[0];
        [SerializeField] private float FadeDuration = 0.1f;

        /// <summary>
        /// Raised with the new interactability when it changes.
        /// </summary>
        public event Action<bool> EventChangeInteractibility;

        /// <summary>
        /// Raised with the new state, as the number of <see cref="VMSelectionState"/>.
        /// </summary>
        public event Action<VMMultiGraphicToggle, int> EventToggleChangedState;

        private VMSelectionState LastState;
        private bool LastIsOn;
        private bool LastInteractable = true;

        public bool IsHover => isPointerInside;

        public bool isOnWithoutNotify
        {
            get => isOn;
            set => SetIsOnWithoutNotify(value);
        }

        private VMSelectionState State => (VMSelectionState)currentSelectionState;

        public void SetIsOnWithoutNotifyAndRefreshVisualState(bool value)
        {
            SetIsOnWithoutNotify(value);
            Refresh(true);
        }

        /// <summary>
        /// Tints the graphics for the current state now, e.g. after their tints changed.
        /// </summary>
        public void Refresh(bool instant)
        {
            LastState = State;
            LastIsOn = isOn;
            foreach (var target in AdditionalTargetGraphics)
            {
                target.SetState(LastState, LastIsOn, instant, FadeDuration);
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
            var state = State;
            if (state == LastState && isOn == LastIsOn)
            {
                return;
            }
            bool stateChanged = state != LastState;
            Refresh(false);
            if (stateChanged)
            {
                EventToggleChangedState?.Invoke(this, (int)state);
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            Refresh(true);
        }
    }
}
