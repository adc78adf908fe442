/*
 * Hides and restores the game's UI on the toggle-visibility input. Showing this view turns off the
 * enabled canvases and the VisualEffect on water objects, pauses time and marks the UI as hidden.
 * Hiding it turns them back on and restores the time state. Toggles are ignored during the intro
 * ticks and while a fullscreen window or the chapter view is up. While the view is shown, the
 * cancel input also hides it.
 */
using System.Collections.Generic;
using System.Linq;
using I2.Loc;
using PC.PCInput;
using PC.WorldView;
using UnityEngine;
using Zenject;

namespace PC.UI
{
    public class PCUIVisibilityToggle : PCUIView
    {
        [Inject]
        IUIController UIController;

        [Inject]
        IInputManager InputManager;

        [Inject]
        PCTimeManager TimeManager;

        [Inject]
        PCDefaults Defaults;

        [SerializeField]
        private List<Canvas> CanvasesToToggle = new List<Canvas>();

        [SerializeField]
        bool CheckOnAllScenes;

        [SerializeField]
        List<PCWaterObject> WaterObjectsToToggle = new List<PCWaterObject>();

        [SerializeField]
        bool Enabled = true;
 
        void Awake()
        {
            // Removing before adding keeps at most one Toggle handler from this object.
            InputManager.UIToggleVisiblilityButtonDown -= Toggle;
            InputManager.UIToggleVisiblilityButtonDown += Toggle;
            // Calls the base Hide directly, so startup touches no canvases and no time state.
            base.Hide();
        }

        void GetAllCanvases()
        {
            if (CheckOnAllScenes)
            {
                // Only enabled canvases are collected, so canvases that were already off stay off
                // when Hide re-enables the list.
                CanvasesToToggle = FindObjectsOfType<Canvas>(true).Where(c => c.enabled).ToList();
            }
            else
            {
                CanvasesToToggle = FindObjectsOfType<Canvas>(true)
                    .Where(c => c.enabled && c.gameObject.scene == gameObject.scene)
                    .ToList();
            }

            // Without the include-inactive flag, only water objects on active game objects are
            // found.
            WaterObjectsToToggle = FindObjectsOfType<PCWaterObject>().ToList();
        }
        
        public void Toggle()
        {
            int tick = TimeManager.GameCurrentTick;
            int intro = Defaults.IntroDelayTicks();
            // For example, with an intro delay of 100 ticks, toggles at tick 100 or earlier are
            // ignored.
            if (tick <= intro)
            {
                return;
            }

            if (UIController.AnyFullscreenWindowActive() || UIController.IsChapterViewActive())
                return;

            if (!IsShown)
            {
                Show();
            }
            else
            {
                Hide();
            }
        }

        void ToggleAllObjectsVisibility()
        {
            foreach (Canvas canvas in CanvasesToToggle)
            {
                // The canvas named CLI Canvas is never toggled.
                if (canvas.gameObject.name != "CLI Canvas")
                    canvas.enabled = Enabled;
            }

            foreach (PCWaterObject water in WaterObjectsToToggle)
            {
                var vfx = water.GetComponent<UnityEngine.VFX.VisualEffect>();
                if (vfx)
                    vfx.enabled = Enabled;
            }
        }

        public override void Show()
        {
            InputManager.UICancelButtonDown -= Hide;
            InputManager.UICancelButtonDown += Hide;
            // The lists are refreshed on every Show, so canvases created since the last toggle are
            // included.
            GetAllCanvases();
            // Enabled is the state applied to canvases and effects, and it is false while this
            // view is shown.
            Enabled = false;
            ToggleAllObjectsVisibility();
            TimeManager.Pause(true);
            UIController.IsUiHidden = true;
            base.Show();
        }

        public override void Hide()
        {
            // Showing subscribes to cancel, and hiding unsubscribes so that cancel does nothing
            // while the UI is visible.
            InputManager.UICancelButtonDown -= Hide;
            Enabled = true;
            ToggleAllObjectsVisibility();
            TimeManager.SetBeforePauseTime();
            UIController.IsUiHidden = false;
            base.Hide();
        }

        public void ResetInputContext()
        {
            InputManager.DisableInputContext(gameObject);
        }
    }
}
