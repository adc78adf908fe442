/*
 * Extends the UI Button so that every extra target graphic advances its fade by unscaled time each
 * frame, and is sent the new selection state whenever it changes. Listeners are told when
 * interactability flips. On enable, the targets snap to the current state with no fade.
 */
using System;
using UnityEngine;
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

        private VMSelectionState LastState;
        /// <summary>
        /// Starts as true, so a button that is not interactable from the start raises the event
        /// with false on its first Update.
        /// </summary>
        private bool LastInteractable = true;

        /// <summary>
        /// The cast relies on VMSelectionState having the same numeric values as Selectable's
        /// SelectionState.
        /// </summary>
        private VMSelectionState State => (VMSelectionState)currentSelectionState;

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
                // Unscaled time keeps the fades running while Time.timeScale is zero.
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
            // With instant set, enabling skips the fade, so nothing carries over from a state
            // reached before the button was disabled.
            Refresh(true);
        }
    }
}
