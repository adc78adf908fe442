/*
 * Works out scrollbar values that bring a selected item into the visible area of a ScrollRect
 * found among this object's children. On selection it sets the scrollbars directly.
 * SmoothScrollToItem instead raises events carrying the target value. Both axes compare the item's
 * edges, padded by OffsetX or OffsetY, with the viewport's edges in content coordinates. The value
 * stays unchanged when the item already fits or the content is no larger than the viewport. The
 * selection handlers can be limited to joystick input through the injected input manager.
 */
using PC.PCInput;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Zenject;

public class PCUIAutoScrollRectOnSelectedItem : MonoBehaviour
{
    [Inject]
    private IInputManager InputManager;
    
    [SerializeField]
    [Tooltip("RectTransform of the container that is a visible part of scroll rect. (usually Viewport or ScrollRect itself)")]
    private RectTransform VisibleRect;
    [SerializeField]
    [Tooltip("RectTransform of whole area that is scrollable through the ScrollRect")]
    private RectTransform WholeScrollRect;
    [SerializeField]
    [Tooltip("Enable this option if your first item's position starts at 0 and next are going below 0, " +
             "for example: WholeScrollRect = 1000. firstItem.y = 0, secondItem.y = -100, thirdItem.y = -200 etc.")]
    private bool InvertVertical = false;
    [SerializeField]
    [Tooltip("Enable this option if your first item's position starts at 0 and next are going below 0, " +
             "for example: WholeScrollRect = 1000. firstItem.x = 0, secondItem.x = -100, thirdItem.x = -200 etc.")]
    private bool InvertHorizontal = false;
    [SerializeField]
    public UnityEngine.Events.UnityEvent<float> EventScrollValueForSmoothScrollHorizontal;
    [SerializeField]
    public UnityEngine.Events.UnityEvent<float> EventScrollValueForSmoothScrollVertical;
    [SerializeField]
    private bool UseOnlyForGamepad;
    /// <summary>
    /// When set, the item position comes from its world position converted into WholeScrollRect's
    /// local space, instead of its anchoredPosition, which is relative to its own parent.
    /// </summary>
    [SerializeField]
    private bool UseSelectedItemPositionRelativeToWholeScrollRect;
    [SerializeField]
    private float OffsetX;
    [SerializeField]
    private float OffsetY;
    
    public void OnItemSelected(BaseEventData item)
    {
        if (UseOnlyForGamepad && !InputManager.IsJoystick)
        {
            return;
        }
        
        // Nothing scrolls if the selected object has no RectTransform.
        var itemRect = item.selectedObject.GetComponent<RectTransform>();
        if (itemRect)
        {
            AutoScrollToSelectedItemOnSelect(itemRect);
        }
    }

    public void OnSpecificRectTransformSelected(RectTransform item)
    {
        if (UseOnlyForGamepad && !InputManager.IsJoystick)
        {
            return;
        }

        AutoScrollToSelectedItemOnSelect(item);
        
    }
    
    public void SmoothScrollToBottom()
    {
        var scrollbarVertical = GetComponentInChildren<ScrollRect>()?.verticalScrollbar;
        if (scrollbarVertical)
        {
            // This only raises the event with 0, the bottom end; its listeners perform the scroll.
            EventScrollValueForSmoothScrollVertical?.Invoke(0);
        }
    }

    public void SmoothScrollToItem(RectTransform itemRectTransform)
    {
        if (!WholeScrollRect || !VisibleRect)
        {
            return;
        }

        // GetComponentInChildren also checks this object itself and takes the first ScrollRect
        // found.
        var scrollbarHorizontal = GetComponentInChildren<ScrollRect>()?.horizontalScrollbar;
        if (scrollbarHorizontal)
        {
            EventScrollValueForSmoothScrollHorizontal?.Invoke(
                GetScrollValueHorizontal(itemRectTransform, scrollbarHorizontal));
        }

        var scrollbarVertical = GetComponentInChildren<ScrollRect>()?.verticalScrollbar;
        if (scrollbarVertical)
        {
            EventScrollValueForSmoothScrollVertical?.Invoke(
                GetScrollValueVertical(itemRectTransform, scrollbarVertical));
        }
    }
    
    private void AutoScrollToSelectedItemOnSelect(RectTransform itemRectTransform)
    {
        if (!WholeScrollRect || !VisibleRect)
        {
            return;
        }

        var scrollbarHorizontal = GetComponentInChildren<ScrollRect>()?.horizontalScrollbar;
        if (scrollbarHorizontal)
        {
            scrollbarHorizontal.value = GetScrollValueHorizontal(itemRectTransform, scrollbarHorizontal);
        }
        var scrollbarVertical = GetComponentInChildren<ScrollRect>()?.verticalScrollbar;
        if (scrollbarVertical)
        {
            scrollbarVertical.value = GetScrollValueVertical(itemRectTransform, scrollbarVertical);
        }
    }

    private float GetScrollValueHorizontal(RectTransform itemRectTransform, Scrollbar scrollbarHorizontal)
    {
        float actualWholeWidth = WholeScrollRect.rect.width;
        float actualVisibleWidth = VisibleRect.rect.width;
        // This is the viewport's right edge, equal to visible + value * (whole - visible).
        // Example: whole 1000, visible 400 and value 0.5 give 700, with a left edge of 300.
        float viewportPosition = actualWholeWidth * scrollbarHorizontal.value + (1f - scrollbarHorizontal.value) * actualVisibleWidth;
        float viewportPositionLeft = viewportPosition - actualVisibleWidth;
            
        float itemWidth = itemRectTransform.rect.width;
        float itemPosition = itemRectTransform.anchoredPosition.x;
        if (UseSelectedItemPositionRelativeToWholeScrollRect)
        {
            itemPosition = WholeScrollRect.InverseTransformPoint(itemRectTransform.position).x;
        }
        // This is the item's right edge with its pivot accounted for. InvertHorizontal moves
        // positions that count down from 0 into the 0..whole range. Example: x -100, width 100,
        // pivot 0.5 and whole 1000 give 950, with a left edge of 850.
        float itemPositionRight = itemPosition + itemRectTransform.pivot.x * itemWidth + (InvertHorizontal ? actualWholeWidth : 0f);
        float itemPositionLeft = itemPositionRight - itemWidth;
        // Content that fits cannot scroll, and the divisions below would use a zero or negative
        // range.
        if (actualWholeWidth <= actualVisibleWidth)
        {
            return scrollbarHorizontal.value;
        }
        
        // Example: whole 1000, visible 400 and right edge 950 give (950 - 400) / 600 ≈ 0.917,
        // which puts the viewport's right edge at 950.
        if (itemPositionRight + OffsetX > viewportPosition) 
        {
            // Scrolls so the item's right edge meets the viewport edge.
            return (itemPositionRight - actualVisibleWidth) / (actualWholeWidth - actualVisibleWidth);
        }
        else if (itemPositionLeft - OffsetX < viewportPositionLeft) 
        {
            // This puts the item's left edge at the viewport's left edge, which is value * (whole
            // - visible). Example: left edge 300 with whole 1000 and visible 400 gives 0.5.
            return itemPositionLeft / (actualWholeWidth - actualVisibleWidth);
        }
        else
        {
            // The item is already inside the viewport with its offsets, so the scroll stays where
            // it is.
            return scrollbarHorizontal.value;
        }
    }

    private float GetScrollValueVertical(RectTransform itemRectTransform, Scrollbar scrollbarVertical)
    {
        float actualWholeHeight = WholeScrollRect.rect.height;
        float actualVisibleHeight = VisibleRect.rect.height;
        // This is the viewport's top edge in content coordinates. The bottom edge is one visible
        // height lower.
        float viewportPosition = actualWholeHeight * scrollbarVertical.value + (1f - scrollbarVertical.value) * actualVisibleHeight;
        float viewportPositionBot = viewportPosition - actualVisibleHeight;
            
        float itemHeight = itemRectTransform.rect.height;
        float itemPosition = itemRectTransform.anchoredPosition.y;
        if (UseSelectedItemPositionRelativeToWholeScrollRect)
        {
            itemPosition = WholeScrollRect.InverseTransformPoint(itemRectTransform.position).y;
        }
        // This is the item's top edge. InvertVertical shifts positions that count down from 0 into
        // the 0..whole range.
        float itemPositionTop = itemPosition + itemRectTransform.pivot.y * itemHeight + (InvertVertical ? actualWholeHeight : 0f);
        float itemPositionBot = itemPositionTop - itemHeight;
        if (actualWholeHeight <= actualVisibleHeight)
        {
            return scrollbarVertical.value;
        }
        
        if (itemPositionTop + OffsetY > viewportPosition)
        {
            // Example: whole 1000, visible 400, top 950 and OffsetY 20 give (970 - 400) / 600 =
            // 0.95, which leaves the viewport top 20 above the item.
            return (itemPositionTop + OffsetY - actualVisibleHeight) / (actualWholeHeight - actualVisibleHeight);
        }
        else if (itemPositionBot - OffsetY < viewportPositionBot)
        {
            // Aligns the item's bottom minus OffsetY with the viewport bottom.
            return (itemPositionBot - OffsetY) / (actualWholeHeight - actualVisibleHeight);
        }
        else
        {
            // The item is fully visible with its offsets, so the value is kept.
            return scrollbarVertical.value;
        }
    }
}
