/*
 * A lighter overlay view: Show and Hide add an optional game pause and turn a list of other
 * objects off and on, and a cancel-button press or a background click outside the view closes it.
 * The cancel and background handlers are bound once at injection rather than on each Show, and
 * Unbind removes them.
 */
using Zenject;
using UnityEngine.Events;
using DG.Tweening;
using System.Collections.Generic;
using PC.PCInput;
using PC.TerrainGrid;
using PC.ContentLock;

namespace PC.UI
{
    public class PCUIViewOverlay : PCUIView
    {
        [UnityEngine.SerializeField] private List<UnityEngine.GameObject> ObjectsDisabledWhenActive = new List<UnityEngine.GameObject>();

        public UnityEvent EventShow;
        public UnityEvent EventHide;

        [UnityEngine.SerializeField] private bool PauseGameOnShow;

        [Zenject.Inject] protected PCTimeManager TimeManager;
        [Zenject.Inject] private PCTelemetryManager TelemetryManager;

        [Zenject.Inject] private PCTerrainGridSelectionController TerrainGridSelectionController;
        [UnityEngine.HeaderAttribute(" ")]
        [Zenject.Inject] protected IInputManager InputManager;

        [Zenject.Inject]
        private void Initialize()
        {
            // Bound once at injection, so the handlers stay attached while hidden; their IsShown
            // check stops them acting then. Remove-then-add keeps a single subscription.
            if (HideOnEscape)
            {
                InputManager.UICancelButtonDown -= OnCancelButton;
                InputManager.UICancelButtonDown += OnCancelButton;
            }

            if (HideOnBackgroundClick)
            {
                TerrainGridSelectionController.BackgroundClickAction -= OnBackgroundClickAction;
                TerrainGridSelectionController.BackgroundClickAction += OnBackgroundClickAction;
            }
        }

        public virtual void Unbind()
        {
            if (InputManager != null)
            {
                InputManager.UICancelButtonDown -= OnCancelButton;
            }

            if (TerrainGridSelectionController != null)
            {
                TerrainGridSelectionController.BackgroundClickAction -= OnBackgroundClickAction;
                // Nulled so a second Unbind skips this step.
                TerrainGridSelectionController = null;
            }
        }

        public override void Show()
        {
            base.Show();
            EventShow?.Invoke();

            if(PauseGameOnShow)
            {
                TimeManager.Pause(true);
            }

            // Objects are turned off unconditionally, and Hide turns all of them back on,
            // including any that were inactive before Show.
            foreach (UnityEngine.GameObject go in ObjectsDisabledWhenActive)
            {
                go.SetActive(false);
            }
        }

        public override void Hide()
        {
            base.Hide();
            EventHide?.Invoke();

            // Restores the time saved by the Pause in Show; both sides run only when
            // PauseGameOnShow is set.
            if (PauseGameOnShow)
            {
                TimeManager.SetBeforePauseTime();
            }

            foreach (UnityEngine.GameObject go in ObjectsDisabledWhenActive)
            {
                go.SetActive(true);
            }
		}

        // Click background handler
        protected virtual void OnBackgroundClickAction()
        {
            // Only clicks outside the view close it, judged by the hover flag from the pointer
            // handlers.
            if (IsShown && !IsHovered)
            {
                TryHide();
            }
        }

        // Click handler

        protected virtual void OnCancelButton()
        {
            if (IsShown)
            {
                TryHide();
            }
        }

        protected virtual void BeginHide()
        {

        }

        private void TryHide()
        {
            // Animated world-object panels go to BeginHide, which does nothing here unless a
            // subclass overrides it.
            if (GetComponent<PCUIAnimatedWorldObjectPanel>())
            {
                BeginHide();
                return;
            }
            Hide();
        }
    }
}
