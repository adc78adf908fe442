/*
 * Computes the target value of a horizontal scrollbar for a page-wise scroll of almost one
 * viewport of whole items. It passes that value out through
 * EventScrollValueForSmoothScrollHorizontal for a listener to animate. Neither public method moves
 * the scrollbar itself, and both do nothing unless both rects and the scrollbar are assigned.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class PCUIScrollPageInScrollRect : MonoBehaviour
{
    [SerializeField, Tooltip("RectTransform of the container that is a visible part of scroll rect. (usually Viewport or ScrollRect itself)")]
    private RectTransform VisibleRect;
    [SerializeField, Tooltip("RectTransform of whole area that is scrollable through the ScrollRect")]
    private RectTransform WholeScrollRect;
    [SerializeField, Tooltip("Single Item in scroll rect to always scroll a page and snap to the whole item rect")]
    private RectTransform ItemRect;
    [SerializeField, Tooltip("If items are in layout group - pass the group to get the spacing and include it in calculation")]
    private HorizontalOrVerticalLayoutGroup layoutGroup;
    [SerializeField] private Scrollbar HorizontalScrollbar;

    [SerializeField] public UnityEvent<float> EventScrollValueForSmoothScrollHorizontal;
    [SerializeField] public UnityEvent<float> EventScrollValueForSmoothScrollVertical;

    public void SmoothScrollLeft()
    {
        if (!WholeScrollRect || !VisibleRect)
        {
            return;
        }

        if (HorizontalScrollbar)
        {
            EventScrollValueForSmoothScrollHorizontal?.Invoke(GetScrollValueHorizontal(HorizontalScrollbar, scrollLeft: true));
        }
    }

    public void SmoothScrollRight()
    {
        if (!WholeScrollRect || !VisibleRect)
        {
            return;
        }

        if (HorizontalScrollbar)
        {
            EventScrollValueForSmoothScrollHorizontal?.Invoke(GetScrollValueHorizontal(HorizontalScrollbar, scrollLeft: false));
        }
    }

    private float GetScrollValueHorizontal(Scrollbar scrollbarHorizontal, bool scrollLeft)
    {
        // Get the width of the scrollRect and viewport
        float totalWidth = WholeScrollRect.rect.width;
        float visibleWidth = VisibleRect.rect.width;
        // Content fits inside the viewport, so there is nothing to scroll and the current value is
        // returned.
        if (totalWidth <= visibleWidth)
        {
            return scrollbarHorizontal.value;
        }
        // Right edge of the visible window in content coordinates, from visibleWidth at value 0 to
        // totalWidth at value 1; e.g. total 1000, visible 400, value 0.5 gives 500 + 200 = 700, so
        // the left edge is 300.
        float visibleContentSpaceWidth =
            (totalWidth * scrollbarHorizontal.value) + ((1 - scrollbarHorizontal.value) * visibleWidth);
        float leftContentEdge = visibleContentSpaceWidth - visibleWidth;
        
        // Calculate number of items to skip for an almost full page scroll
        var itemWidth = ItemRect.rect.width;
        // Whole items that fit in view, minus one, so one item stays visible across the jump; e.g.
        // 400 / 90 truncates to 4, giving 3.
        var itemsToSkip = (int) (visibleWidth / itemWidth) - 1;
        
        // Calculate the new position of the right edge of the viewport.
        float newRightEdge = visibleContentSpaceWidth + (itemsToSkip * (itemWidth + (layoutGroup ? layoutGroup.spacing : 0)));
        float newLeftEdge = leftContentEdge - (itemsToSkip * (itemWidth + (layoutGroup ? layoutGroup.spacing : 0)));
        
        if (!scrollLeft)
        {
            // clamp between 0 and 1
            float leftNormalized = (newRightEdge - visibleWidth) / (totalWidth - visibleWidth);
            return leftNormalized >= 1 ? 1 : leftNormalized;
        }
        else
        {
            // Normalizes the new left edge directly, e.g. 0 / 600 = 0. Only the lower bound is
            // clamped.
            float rightNormalized = newLeftEdge / (totalWidth - visibleWidth);
            return rightNormalized < 0 ? 0 : rightNormalized;
        }
    }
}
