/*
 * Copies the layout of one RectTransform onto another each time this component is enabled, and
 * carries the origin's visibility over to the target and to an optional companion component.
 * OnEnable takes one of three paths. If the origin is inactive, the target is hidden. In delayed
 * mode, the target is hidden until an end-of-frame coroutine copies the layout and then shows it.
 * Otherwise the layout is copied at once. Both copying paths use
 * MatchElementOriginToElementToAdjust, and nothing happens if either RectTransform is unassigned.
 */
namespace PC.UI
{
    using System.Collections;
    using UnityEngine;

    /// <summary>
    /// Adjust PCUIElementToAdjust RectTransform to other object that you should define in Inspector.
    /// </summary>
    public class PCUIElementRectTransformAdjuster : MonoBehaviour
    {
        /// <summary>
        /// It will be used as origin for PCUIElementToAdjust.
        /// </summary>
        [SerializeField]
        private RectTransform ElementOrigin;

        /// <summary>
        /// It will be adjusted to ElementOrigin values.
        /// </summary>
        [SerializeField]
        private RectTransform ElementToAdjust;

        /// <summary>
        /// Component that is disabled while ElementOrigin is disabled.
        /// </summary>
        [SerializeField]
        private MonoBehaviour ComponentToDisableIfOriginDisabled;

        /// <summary>
        /// Wait by adjusting ElementOrigin props to ElementToAdjust until new frame is rendered.
        /// </summary>
        [SerializeField]
        private bool AdjustElementFrameDelayed;

        private void OnEnable()
        {
            if (ElementToAdjust == null || ElementOrigin == null)
            {
                return;
            }

            // Only the origin's own active flag is checked, so an origin whose parent is inactive
            // still counts as active here.
            if (!ElementOrigin.gameObject.activeSelf)
            {
                ElementToAdjust.gameObject.SetActive(false);
                if (ComponentToDisableIfOriginDisabled)
                {
                    ComponentToDisableIfOriginDisabled.enabled = false;
                }

                return;
            }

            // Hiding the target first keeps it from being drawn with stale layout during the frame
            // before the coroutine copies the values.
            if (AdjustElementFrameDelayed)
            {
                ElementToAdjust.gameObject.SetActive(false);
                if (ComponentToDisableIfOriginDisabled)
                {
                    ComponentToDisableIfOriginDisabled.enabled = false;
                }

                StartCoroutine(MatchElementOriginToElementToAdjustDelayed());
                return;
            }

            // Any inactive origin has already returned above, so at this point this line activates
            // the target and enables the companion component.
            ElementToAdjust.gameObject.SetActive(ElementOrigin.gameObject.activeSelf);
            if (ComponentToDisableIfOriginDisabled)
            {
                ComponentToDisableIfOriginDisabled.enabled = ElementOrigin.gameObject.activeSelf;
            }

            MatchElementOriginToElementToAdjust();
        }

        private IEnumerator MatchElementOriginToElementToAdjustDelayed()
        {
            // The copy runs only after the current frame has finished rendering; only then is the
            // target shown and the companion component re-enabled.
            yield return new WaitForEndOfFrame();
            MatchElementOriginToElementToAdjust();
            ElementToAdjust.gameObject.SetActive(true);
            if (ComponentToDisableIfOriginDisabled)
            {
                ComponentToDisableIfOriginDisabled.enabled = true;
            }
        }

        private void MatchElementOriginToElementToAdjust()
        {
            var tempElementOriginPivot = ElementOrigin.pivot;
            var tempElementOriginPosition = ElementOrigin.anchoredPosition;
            var tempElementOriginAnchorMin = ElementOrigin.anchorMin;
            var tempElementOriginAnchorMax = ElementOrigin.anchorMax;
            var tempElementOriginSizeDelta = ElementOrigin.sizeDelta;
            var tempElementOriginPosition3 = ElementOrigin.position;
            var tempRect = ElementOrigin.rect;
            var tempX = tempRect.width;
            var tempY = tempRect.height;

            // Pivot and anchors are copied before anchoredPosition and sizeDelta, because those
            // two values are measured relative to the anchors and pivot.
            ElementToAdjust.pivot = tempElementOriginPivot;
            ElementToAdjust.anchorMin = tempElementOriginAnchorMin;
            ElementToAdjust.anchorMax = tempElementOriginAnchorMax;
            ElementToAdjust.anchoredPosition = tempElementOriginPosition;
            ElementToAdjust.sizeDelta = tempElementOriginSizeDelta;
            // The world position is applied last and overrides the anchored offset, which places
            // the target over the origin even when their parents differ.
            ElementToAdjust.position = tempElementOriginPosition3;
            ElementToAdjust.rect.Set(tempElementOriginPosition3.x, tempElementOriginPosition3.y, tempX, tempY);

            // The origin's actual rect width and height are forced through the current anchors, so
            // the target matches in size even when sizeDelta alone would resolve differently under
            // its parent.
            ElementToAdjust.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, tempX);
            ElementToAdjust.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, tempY);
        }
    }
}
