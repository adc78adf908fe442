/*
 * A ScrollRect whose content can be zoomed by scaling it and panned with the keyboard as well as
 * by left-mouse drag. Each frame, Update pans by the move axis and zooms by the camera-zoom input.
 * Both use unscaled delta time, so they keep working while time scale is zero. Zoom clamps the new
 * scale, reports it as a 0–1 fraction through EventZoomValueChanged and passes it to SetZoom,
 * which rescales the content and shifts its position proportionally. Starting a drag or a keyboard
 * pan raises the panned event once per gesture.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using VM;
using Zenject;
using PC.PCInput;

namespace PC.UI
{
    public class PCUIZoomableScrollRect : ScrollRect
    {
        #region Properties

        [SerializeField] private float MinContentScale = 0.2f;
        [SerializeField] private float MaxContentScale = 3;
        [SerializeField] private float KeyboardZoomingSpeed = 1;
        [SerializeField] private float KeyboardPanningSpeed = 500;
        [SerializeField] private VMEventVoid PCUIEventZoomableScrollRectPanned;

        [Inject] private IInputManager InputManager;
        private bool IsBeingPanned;
        private bool IsBeingDragged;
        private Vector2 PreviousContentAnchoredPosition;

        #endregion
        
        #region Monobehaviour
        
        private void Update()
        {
            // With a joystick active, or before an input manager is injected, no keyboard panning
            // or zooming happens here.
            if (InputManager == null || InputManager.IsJoystick)
            {
                return;
            }

            Pan(KeyboardPanningSpeed);
            Zoom(-InputManager.ZoomCamera * Time.unscaledDeltaTime * KeyboardZoomingSpeed);
        }
        #endregion
        
        #region Scroll Rect

        public override void OnBeginDrag(PointerEventData eventData)
        {
            // Only left-button drags reach the base ScrollRect, so right or middle drags never
            // scroll the content.
            if (eventData.button == PointerEventData.InputButton.Left)
            {
                eventData.button = PointerEventData.InputButton.Left;
                base.OnBeginDrag(eventData);
            }
        }

        public override void OnEndDrag(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left)
            {
                eventData.button = PointerEventData.InputButton.Left;
                base.OnEndDrag(eventData);
            }
        }

        public override void OnDrag(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left)
            {
                eventData.button = PointerEventData.InputButton.Left;
                base.OnDrag(eventData);
            }
            
            // This check runs for any button. The panned event fires once when the content starts
            // moving, and it re-arms after a drag event in which the position did not change.
            if (content.anchoredPosition != PreviousContentAnchoredPosition)
            {
                if (!IsBeingDragged)
                {
                    IsBeingDragged = true;
                    if(PCUIEventZoomableScrollRectPanned != null)
                        PCUIEventZoomableScrollRectPanned.Invoke();
                }
            }
            else
            {
                IsBeingDragged = false;
            }
            PreviousContentAnchoredPosition = content.anchoredPosition;
        }

        public override void OnScroll(PointerEventData data)
        {
            // Wheel input zooms instead of scrolling; e.g. a scrollDelta.y of 1 with sensitivity
            // 0.1 requests a scale 10% larger.
            Zoom(data.scrollDelta.y * scrollSensitivity);
        }
        #endregion
        #region Functions

        public void Pan(float panningSpeed)
        {
            // Negated so the content moves opposite to the input; e.g. axis (1,0) at speed 500
            // over 0.02 s shifts the content by -10 in x.
            Vector2 ControlledAxis = -InputManager.MoveAxisRawVector;
            content.anchoredPosition += ControlledAxis * Time.unscaledDeltaTime * panningSpeed;
            if (ControlledAxis.IsNotZero())
            {
                if (!IsBeingPanned)
                {
                    IsBeingPanned = true;
                    if(PCUIEventZoomableScrollRectPanned != null)
                        PCUIEventZoomableScrollRectPanned.Invoke();
                }
            }
            else
            {
                IsBeingPanned = false;
            }
        }
        
        public void SetZoomByPercentage(float percentage)
        {
            // Maps the fraction linearly onto the scale range; with the defaults of 0.2 to 3, a
            // fraction of 0.5 gives 1.6. Values outside 0–1 are not clamped here.
            var scale = MinContentScale + ((MaxContentScale - MinContentScale) * percentage);
            SetZoom(scale);
        }

        private void SetZoom(float newScale)
        {
            float currentScale = content.localScale.x;
            // Relative change from the current uniform scale; e.g. going from 1 to 1.5 gives 0.5.
            var ratioBefore = (newScale - currentScale) / currentScale;
            // An unchanged scale returns early, leaving both the content and the tooltip
            // untouched.
            if (Mathf.Approximately(ratioBefore, 0))
            {
                return;
            }

            VMFixedTooltipView fixedTooltip = GetComponentInChildren<VMFixedTooltipView>();
            Vector3 tooltipScale = Vector3.one, tooltipPosition = Vector3.one;
            Transform parent = null;
            if (fixedTooltip != null)
            {
                tooltipScale = fixedTooltip.transform.lossyScale;
                tooltipPosition = fixedTooltip.transform.position;

                parent = fixedTooltip.transform.parent;
                // The fixed tooltip is detached during the rescale and then restored with its
                // former world scale and position, so zooming neither resizes nor moves it.
                fixedTooltip.transform.parent = null;
            }

            content.localScale = Vector3.one * newScale;
            // The offset grows by the same ratio as the scale; e.g. position (100,0) zoomed from 1
            // to 2 gives a ratio of 1 and ends at (200,0).
            content.anchoredPosition += content.anchoredPosition * ratioBefore;
            
            if (fixedTooltip != null)
            {
                fixedTooltip.transform.localScale = tooltipScale;
                fixedTooltip.transform.position = tooltipPosition;

                fixedTooltip.transform.parent = parent;
            }
        }

        public void Zoom(float changeValue)
        {
            // A multiplicative step, then a clamp; e.g. scale 1 with change -0.5 gives 0.5, while
            // change -0.9 gives 0.1, which clamps to 0.2 with the defaults.
            float newScale = Mathf.Clamp(content.localScale.x * (1 + changeValue), MinContentScale, MaxContentScale);
            var zoomPercentage = (newScale - MinContentScale) / (MaxContentScale - MinContentScale);
            // The fraction comes from the clamped scale and is sent even when clamping leaves the
            // scale unchanged; in that case SetZoom then returns early.
            EventZoomValueChanged?.Invoke(zoomPercentage);
            
            SetZoom(newScale);
        }
        #endregion

        #region Event subsocribtion

        [SerializeField]
        public UnityEvent<float> EventZoomValueChanged;
        #endregion
        
    }
}
