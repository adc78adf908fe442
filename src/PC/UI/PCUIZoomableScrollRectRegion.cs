/*
 * Makes a zoomable scroll rect a navigation region that a gamepad can pan and zoom. Switching the
 * active controller to or away from a joystick enters or exits the region, which toggles UI
 * movement mode and centres the simulated cursor. Every frame with a joystick active, the scroll
 * rect is panned and zoomed from the input manager's values.
 */
using PC.Extensions;
using PC.PCInput;
using Rewired;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace PC.UI
{
    [RequireComponent(typeof(PCUIZoomableScrollRect))]
    public class PCUIZoomableScrollRectRegion : PCUIRegion
    {
        [Header("ZoomableScrollRectRegion parameters:")]
        [SerializeField] private float GamepadZoomingSpeed = 1f;
        [SerializeField] private float PanningSpeed = 500;

        private PCUIZoomableScrollRect ZoomableScrollRect;

        [Inject] private IInputManager InputManager;

        protected override void Awake()
        {
            base.Awake();
            // Cached after base.Awake; RequireComponent makes sure the scroll rect exists on this
            // object.
            ZoomableScrollRect = GetComponent<PCUIZoomableScrollRect>();
        }

        protected override void OnEnable()
        {
            // Subscribed per enable and removed in OnDisable and OnDestroy; removing a handler
            // that is not subscribed does nothing, so the double removal has no effect.
            InputManager.EventActiveControllerChangedToJoystick += HandleInputModeChanged;
            base.OnEnable();
        }

        protected override void OnDisable()
        {
            InputManager.EventActiveControllerChangedToJoystick -= HandleInputModeChanged;
            base.OnDisable();
        }

        protected override void Update()
        {
            base.Update();

            // Panning and zooming run only with a joystick; mouse input is left to the scroll rect
            // itself.
            if (!InputManager.IsJoystick) return;

            ZoomableScrollRect.Pan(PanningSpeed);
            // Unscaled delta time keeps zooming working while game time is paused. The input is
            // negated before use; e.g. ZoomCamera 1 at 0.02 s per frame and speed 1 gives a zoom
            // step of -0.02.
            ZoomableScrollRect.Zoom(-InputManager.ZoomCamera * Time.unscaledDeltaTime * GamepadZoomingSpeed);
        }

        private void HandleInputModeChanged(bool active)
        {
            if (active) OnRegionEntered();
            else OnRegionExited();
        }

        public override void OnRegionEntered()
        {
            // Entering does nothing for keyboard and mouse; with a joystick it takes over the
            // stick for UI movement and centres the simulated cursor on this object.
            if (!InputManager.IsJoystick) return;

            InputManager.SetUIMovementMode(true);
            if (CursorSimulator) CursorSimulator.ActivateCenteredCursor(gameObject);
        }

        public override void OnRegionExited()
        {
            // Always turns UI movement mode off, whichever input device is active.
            InputManager.SetUIMovementMode(false);
        }

        private void OnDestroy()
        {
            InputManager.EventActiveControllerChangedToJoystick -= HandleInputModeChanged;
        }

        /// <summary>
        /// Reports no neighbouring selectable in any direction, whatever selectables are offered.
        /// </summary>
        protected override Selectable AutomaticFindSelectableInDirection(Selectable originalSelectable, Selectable[] acceptableSelectables, Vector3 direction)
        {
            return null;
        }
    }
}
