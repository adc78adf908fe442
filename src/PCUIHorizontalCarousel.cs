/*
 * Moves a horizontal strip (ThisRectTransform) so that the selected item's center lines up with
 * the center of a visible viewport. Items are gathered from the active children of
 * ItemListContainer by RefreshItems, which runs on the first LateUpdate unless
 * EnableManualInitialization is set. Selecting an index turns the item's Toggle on and can lift
 * its Canvas above the others. It then works out the target X and either sets localPosition
 * directly or passes the value to EventMoveScrollRect for an animated move. The delayed variants
 * run one frame later through the injected coroutine manager, with at most one pending at a time.
 * PreviousIndex holds the current item and drives next/previous navigation.
 */
using System.Collections;
using System.Collections.Generic;
using PC;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using VM;
using Zenject;


public class PCUIHorizontalCarousel : MonoBehaviour
{
	[Inject]
	private PCCoroutineManager CoroutineManager;
	
	/// <summary>
	/// Handle of the pending delayed scroll, kept so a newer request can cancel it; null when
	/// nothing is pending.
	/// </summary>
	private IEnumerator OnEnablePositionCoroutine;
	
	[SerializeField]
	private UnityEvent<float> EventMoveScrollRect;
	
	[SerializeField]
	private Transform ItemListContainer;
	
	[SerializeField]
	private RectTransform ThisRectTransform;
	
	[SerializeField]
	private RectTransform visibleRectTransform;
	
	[SerializeField]
	private float Offset;
	
	[SerializeField]
	private bool UseSmoothTransition = true;
	
	[SerializeField]
	private bool EnableSettingSelectedItemOnTop = true;
	
	[SerializeField]
	private bool EnableManualInitialization;

	[SerializeField]
	private bool CheckCarouselSetFromRefreshItems;

	/// <summary>
	/// Index applied by RefreshItemsAndSetInitialItem; any negative value means none. Every
	/// completed ScrollToSelectedItem resets it to -1.
	/// </summary>
	public int IndexToSetOnRefreshItems { get; set; } = -1;

	// store data
	private List<Canvas> ItemsCanvases = new List<Canvas>();
	private List<RectTransform> ItemsRTs = new List<RectTransform>();

	private int PreviousIndex = -1;

	/// <summary>
	/// Set when RefreshItemsAndSetInitialItem places the carousel. If
	/// CheckCarouselSetFromRefreshItems is on, the next ScrollToSelectedItem is skipped once and
	/// this flag is cleared.
	/// </summary>
	private bool CarouselSetFromRefreshItems;
	private bool Initialized;

    public void ScrollToSelectedItemDelayed(int index)
	{
		// Cancelling first means only the latest delayed request takes effect.
		ClearRecalculatingDimensionsCoroutine();
		CoroutineManager.CreateCoroutine(OnEnablePositionCoroutine = InvokeScrollToSelectedItemCoroutine(index));
	}

	private IEnumerator InvokeScrollToSelectedItemCoroutine(int index, bool forceNoSmoothScroll = false)
	{
		yield return null;

		if (forceNoSmoothScroll)
		{
			ScrollToSelectedItemNoSmoothScroll(index);
		}
		else
		{
			ScrollToSelectedItem(index);
		}
		
		// Drops the stored handle once the scroll has run, so a later request has nothing stale to
		// cancel.
		ClearRecalculatingDimensionsCoroutine();
	}

	private void ClearRecalculatingDimensionsCoroutine()
	{
		if (OnEnablePositionCoroutine == null)
		{
			return;
		}

		CoroutineManager.CancelCoroutine(OnEnablePositionCoroutine);
		OnEnablePositionCoroutine = null;
	}


	private void SetItemOnTopAndAdjustVisuals(GameObject itemCanvas)
    {
	    if (EnableSettingSelectedItemOnTop)
	    {
		    // Resetting every canvas first leaves only the selected item with sorting override;
		    // each selection adds one to that item's current sortingOrder.
		    ItemsCanvases.ForEach(item => item.overrideSorting = false);
		    
            Canvas itemCanvasScript = itemCanvas.GetComponent<Canvas>();
            var itemCanvasSortingOrder = itemCanvasScript.sortingOrder;
            itemCanvasScript.overrideSorting = true;
            itemCanvasScript.sortingOrder = itemCanvasSortingOrder + 1;
	    }
	    
        // Every item must carry a Toggle, even when the sorting step is off.
        itemCanvas.GetComponent<Toggle>().isOn = true;
    }


    public void ScrollToNextItem()
    {
        // Also stops when the list is empty (-1 >= -1) and at the last item.
        if (PreviousIndex >= ItemsRTs.Count - 1)
        {
            return;
        }

        ScrollToSelectedItem(PreviousIndex + 1);
    }


    public void ScrollToPreviousItem()
    {
        // No move from the first item, or before any item has been selected (PreviousIndex -1).
        if (PreviousIndex <= 0)
        {
            return;
        }

        ScrollToSelectedItem(PreviousIndex - 1);
    }

    
    public void ScrollToSelectedItem(int index)
    {
        if (!gameObject.activeInHierarchy)
        {
            return;
        }

        if (CheckCarouselSetFromRefreshItems && CarouselSetFromRefreshItems)
        {
	        CarouselSetFromRefreshItems = false;
	        return;
        }
        
        IndexToSetOnRefreshItems = -1;
        // The index must be within ItemsRTs; it refers to active children in their order under the
        // container.
        var item = ItemsRTs[index];
        var itemCanvas = item.gameObject;
        SetItemOnTopAndAdjustVisuals(itemCanvas);
        var newXPos = GetNewXPositionForItemCenter(index);
        if (UseSmoothTransition)
        {
            InvokeEventWithXPositionForSmoothAnimation(newXPos);
        }
        else
        {
	        SetNewXPosition(newXPos);
        }

        PreviousIndex = index;
    }


    public void ScrollToSelectedItemDelayedForceNoSmoothScroll(int index)
    {
        ClearRecalculatingDimensionsCoroutine();
		CoroutineManager.CreateCoroutine(OnEnablePositionCoroutine = InvokeScrollToSelectedItemCoroutine(index, true));
    }


    private void ScrollToSelectedItemNoSmoothScroll(int index)
    {
        var item = ItemsRTs[index];
        var itemCanvas = item.gameObject;
        SetItemOnTopAndAdjustVisuals(itemCanvas);
        var newXPos = GetNewXPositionForItemCenter(index);
        SetNewXPosition(newXPos);

        PreviousIndex = index;
    }
    

    private float GetNewXPositionForItemCenter(int index)
    {
        var prefabRT = ItemsRTs[index];
        var rectWidth = prefabRT.rect.width;
        // Anchored X of the item's center. Example: width 200, pivot x 0, anchored x 300 gives 300
        // + 0.5 * 200 = 400.
        var x = prefabRT.anchoredPosition.x + (.5f - prefabRT.pivot.x) * rectWidth;
        
        var scrollRect = ThisRectTransform.rect;
        var visibileRect = visibleRectTransform.rect;
        // Example: visible width 800, item center 400, strip pivot 0.5 and width 2000 gives 400 -
        // 400 + 1000 = 1000.
        var newXPos = (visibileRect.width / 2) - x + ThisRectTransform.pivot.x * scrollRect.width;

        // No extra offset on the first selection or when the item is unchanged; moving to a lower
        // index adds -Offset, and a higher index adds +Offset.
        var offset = PreviousIndex < 0 || PreviousIndex == index ? 0f : PreviousIndex > index ? -Offset : Offset;
        
        return newXPos + offset;
    }
    

    private void SetNewXPosition(float xPos)
    {
        ThisRectTransform.localPosition = new Vector2(xPos, ThisRectTransform.localPosition.y);
    }


    private void InvokeEventWithXPositionForSmoothAnimation(float xPos)
    {
        EventMoveScrollRect?.Invoke(xPos);
    }


    private void LateUpdate()
    {
        // Automatic setup happens once, on the first LateUpdate, when item layout has had a frame
        // to settle.
        if (Initialized || EnableManualInitialization)
	        return;
        
        RefreshItems();
        
        Initialized = true;
    }

    public void RefreshItems()
    {
	    ItemsCanvases.Clear();
	    ItemsRTs.Clear();

        // Inactive children are skipped. A child without a Canvas still goes into ItemsRTs, so the
        // two lists can differ in length.
        foreach (Transform child in ItemListContainer)
        {
            if (child.gameObject.activeSelf)
            {
	            Canvas childCanvas = child.GetComponent<Canvas>();
	            if (childCanvas)
	            {
		            ItemsCanvases.Add(childCanvas);
	            }
	            
	            RectTransform childRT = child.GetComponent<RectTransform>();
	            if (childRT)
	            {
		            ItemsRTs.Add(child.GetComponent<RectTransform>());
	            }
            }
        }
    }

    public void RefreshItemsAndSetInitialItem()
    {
	    RefreshItems();

	    // With no pending index the list is refreshed but the position is left as is.
	    if (IndexToSetOnRefreshItems < 0)
	    {
		    return;
	    }

	    if (!Initialized)
	    {
		    // Rebuilding the layout first gives the items valid positions when this runs before
		    // the first LateUpdate.
		    InitializeAndRecalculateSizes();
	    }
	    
	    // Set before scrolling, so the next ScrollToSelectedItem is skipped when
	    // CheckCarouselSetFromRefreshItems is on.
	    CarouselSetFromRefreshItems = true;
	    ScrollToSelectedItemNoSmoothScroll(IndexToSetOnRefreshItems);
	    IndexToSetOnRefreshItems = -1;
    }

    private void InitializeAndRecalculateSizes()
    {
	    // refresh content within layout groups
	    LayoutRebuilder.ForceRebuildLayoutImmediate(ThisRectTransform);
	    
	    // Stops LateUpdate from refreshing the items again.
	    Initialized = true;
    }
}
