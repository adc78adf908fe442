/*
 * Keeps a header RectTransform lined up with the visible part of a scrollable, zoomable content
 * rect by moving it whenever the referenced scrollbars change or the zoom changes. OnEnable
 * subscribes to each scrollbar its AutoScroll flag allows and applies the current value at once,
 * but adds no listeners when the content fits inside the visible rect on both axes. Each handler
 * turns the normalized scrollbar value into an anchored position in the content's unscaled units.
 * It then counter-scales either the header itself or the header positioners' children, so they
 * keep their on-screen size at any zoom.
 */
using PC.UI;
using UnityEngine;
using UnityEngine.UI;
using VM;


public class PCUIAutoScrollableHeader : MonoBehaviour
{
	[SerializeField]
	private Scrollbar ReferenceVScrollbar;

	[SerializeField]
	private Scrollbar ReferenceHScrollbar;

	[SerializeField]
	private RectTransform VisibleRect;

	[SerializeField]
	private RectTransform WholeScrollRect;

	[SerializeField]
	private RectTransform AdditionalOffsetContainer;

	[SerializeField]
	private PCUIZoomableScrollRect ScaleTrigger;

	[SerializeField]
	private RectTransform ItemToSet;

	[SerializeField]
	private float TopOffset;

	[SerializeField]
	private float LeftOffset;

	[SerializeField]
	private bool AutoScrollVertical;

	[SerializeField]
	private bool AutoScrollHorizontal;

	[SerializeField]
	private bool ResizeParentObjectOnly;

	[SerializeField]
	private PCUIHeaderPositioner HorizontalHeaderPositioner;

	[SerializeField]
	private PCUIHeaderPositioner VerticalHeaderPositioner;


	public void OnEnable()
	{
		var wholeScrollHeight = WholeScrollRect.rect.height;
        var visibleRectHeight = VisibleRect.rect.height;
        var wholeScrollWidth = WholeScrollRect.rect.width;
        var visibleRectWidth = VisibleRect.rect.width;

        // Content that fits on both axes needs no following, so the header is left where it is and
        // nothing is subscribed.
        if (wholeScrollHeight <= visibleRectHeight && wholeScrollWidth <= visibleRectWidth)
        {
	        return;
        }

        if (AutoScrollVertical)
        {
	        ReferenceVScrollbar.onValueChanged.AddListener(OnVScrollbarValueChanged);
	        OnVScrollbarValueChanged(ReferenceVScrollbar.value);
        }

        if (AutoScrollHorizontal)
        {
	        ReferenceHScrollbar.onValueChanged.AddListener(OnHScrollbarValueChanged);
	        OnHScrollbarValueChanged(ReferenceHScrollbar.value);
        }

        if (ScaleTrigger)
        {
	        ScaleTrigger.EventZoomValueChanged.AddListener(OnScaleChanged);
        }
	}


	private void OnDisable()
	{
		ReferenceVScrollbar.onValueChanged.RemoveListener(OnVScrollbarValueChanged);
		ReferenceHScrollbar.onValueChanged.RemoveListener(OnHScrollbarValueChanged);

		if (ScaleTrigger)
		{
			ScaleTrigger.EventZoomValueChanged.RemoveListener(OnScaleChanged);
		}
	}
	

	private void OnVScrollbarValueChanged(float scrollValue)
	{
		float wholeScrollHeight = WholeScrollRect.rect.height;
		// The visible height is divided by the content's Y scale to express it in the same
		// unscaled units as WholeScrollRect.rect.height.
		float visibleRectHeight = VisibleRect.rect.height / WholeScrollRect.localScale.y;
		float offsetMaxY = AdditionalOffsetContainer.offsetMax.y;

        // Interpolates from the visible height at value 0 to the whole height at value 1. Example:
        // whole 1000, visible 400, scale 1, value 0 gives 400, so Y = 400 - 1000 = -600 before
        // offsets; value 1 gives Y = 0.
        var lerpedRectHeight = (wholeScrollHeight * scrollValue) + ((1f - scrollValue) * visibleRectHeight);
        // TopOffset is divided by the scale so it stays a fixed on-screen distance, and the
        // container's offsetMax.y is subtracted to cancel that container's own shift.
        ItemToSet.anchoredPosition = new Vector2(ItemToSet.anchoredPosition.x, lerpedRectHeight - wholeScrollHeight + (TopOffset / WholeScrollRect.localScale.y) - offsetMaxY);

        if (ResizeParentObjectOnly)
        {
	        // Uniform counter-scale using the X scale on all axes; zoom 2 gives localScale 0.5.
	        // The positioners are skipped in this mode.
	        ItemToSet.localScale = Vector3.one / WholeScrollRect.localScale.x;
	        return;
        }

        if (VerticalHeaderPositioner)
        {
	        // Each positioner counter-scales its children by the scale of its own axis.
	        VerticalHeaderPositioner.AdjustScaleOfChildren(WholeScrollRect.localScale.y);
        }

        if (HorizontalHeaderPositioner)
        {
	        HorizontalHeaderPositioner.AdjustScaleOfChildren(WholeScrollRect.localScale.x);
        }
	}
	

	private void OnHScrollbarValueChanged(float scrollValue)
	{
		float wholeScrollWidth = WholeScrollRect.rect.width;
		float visibleRectWidth = VisibleRect.rect.width / WholeScrollRect.localScale.x;
		float offsetMinX = AdditionalOffsetContainer.offsetMin.x;

        // Unlike the vertical case, the visible width is subtracted, so value 0 gives 0. Example:
        // whole 1000, visible 400, value 0.5 gives 500 + 200 - 400 = 300.
        var lerpedRectWidth = (wholeScrollWidth * scrollValue) + ((1f - scrollValue) * visibleRectWidth) - visibleRectWidth;
        ItemToSet.anchoredPosition = new Vector2(lerpedRectWidth + (LeftOffset / WholeScrollRect.localScale.x) - offsetMinX, ItemToSet.anchoredPosition.y);

        if (ResizeParentObjectOnly)
        {
	        ItemToSet.localScale = Vector3.one / WholeScrollRect.localScale.x;
	        return;
        }

        if (VerticalHeaderPositioner)
        {
	        VerticalHeaderPositioner.AdjustScaleOfChildren(WholeScrollRect.localScale.y);
        }

        if (HorizontalHeaderPositioner)
        {
	        HorizontalHeaderPositioner.AdjustScaleOfChildren(WholeScrollRect.localScale.x);
        }
	}


	/// <summary>
	/// The scale argument is not read; the handlers take WholeScrollRect.localScale directly, so
	/// that scale must already be updated when this event fires.
	/// </summary>
	public void OnScaleChanged(float scale)
	{
		if (AutoScrollVertical)
		{
			OnVScrollbarValueChanged(ReferenceVScrollbar.value);
		}

		if (AutoScrollHorizontal)
		{
			OnHScrollbarValueChanged(ReferenceHScrollbar.value);
		}
	}
}
