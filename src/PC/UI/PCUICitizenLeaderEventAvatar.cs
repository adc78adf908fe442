/*
 * Drives the look of a leader portrait in an event window. The portrait tint and frame alpha
 * switch between a normal pair and a highlight pair. Pointer enter and exit first run the base
 * view logic, then raise the matching UnityEvent, then reapply the highlight.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

namespace PC.UI
{
    public class PCUICitizenLeaderEventAvatar : PCUIView
    {
        [SerializeField] private Image Portrait;
        [SerializeField] private Color PortraitNormalColor;
        [SerializeField] private Color PortraitHighlightColor;
        [SerializeField] private Image Frame;
        [SerializeField] private float FrameNormalAlpha;
        [SerializeField] private float FrameHighlightAlpha = 1f;
        
        public UnityEvent UnityEventOnHoverEnter;
        public UnityEvent UnityEventOnHoverExit;

        public override void OnEnable()
        {
            // Highlight is applied before the base enable logic runs, so the avatar starts out in
            // its highlight colors.
            SetHighlightOn(true);
            base.OnEnable();
        }

        /// <summary>
        /// True selects PortraitHighlightColor and FrameHighlightAlpha, and false selects the
        /// normal pair. FrameNormalAlpha is 0 unless it is set in the inspector.
        /// </summary>
        public void SetHighlightOn(bool highlight)
        {
            if(highlight)
            {
                Portrait.color = PortraitHighlightColor;
                Frame.SetAlpha(FrameHighlightAlpha);
            }
            else
            {
                Portrait.color = PortraitNormalColor;
                Frame.SetAlpha(FrameNormalAlpha);
            }
        }

        public override void OnPointerEnter(PointerEventData eventData)
        {
            base.OnPointerEnter(eventData);
            UnityEventOnHoverEnter.Invoke();
            SetHighlightOn(true);
        }

        public override void OnPointerExit(PointerEventData eventData)
        {
            base.OnPointerExit(eventData);
            UnityEventOnHoverExit.Invoke();
            SetHighlightOn(true);
        }
    }
}
