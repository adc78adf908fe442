using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Pins ItemToSet just below the top edge of ItemToStickTo while that edge is above zero, and
/// otherwise returns it to its starting y.
/// </summary>
public class PCUIAnchorObjectToMaxPosition : MonoBehaviour
{
    [SerializeField]
    private Scrollbar ReferenceScrollbar;
    [SerializeField]
    private RectTransform ItemToStickTo;
    [SerializeField]
    private RectTransform ItemToSet;
    [SerializeField]
    private bool InvertVertical = true;

    [SerializeField]
    List<HorizontalOrVerticalLayoutGroup> LayoutGroupsToRefresh = new List<HorizontalOrVerticalLayoutGroup>();
    [SerializeField]
    List<ContentSizeFitter> ContentSizeFittersToRefresh = new List<ContentSizeFitter>();

    float InitialAnchorValue;

    private void Awake()
    {
        // Captured once in Awake; this is the rest position used whenever the stick-to edge is at
        // or below zero.
        InitialAnchorValue = ItemToSet.anchoredPosition.y;
    }

    public void BindToScrollBar()
    {
        // Removing first keeps repeated binds from stacking duplicate listeners.
        ReferenceScrollbar.onValueChanged.RemoveListener(OnScrollbarValueChanged);
        ReferenceScrollbar.onValueChanged.AddListener(OnScrollbarValueChanged);
        RefreshObjectPosition();        
    }

    private void OnEnable()
    {
        BindToScrollBar();
    }

    //After some scrolling, the list can actually get new height (new items for display, etc.), and after that, the scrolling might get adjusted to new values, but this object wont update item position
    //To avoid this problem, we need this function to be called so this item would refresh it's position afterwards (if necessary)
    //In our case, resizeable lists are triggered by OnEnable, which is when this event OnValueChanged is re-binded (because it is unbinded OnDisable, and the list has to be re-enabled, hence re-binding)
    //So we need to call this function to cover this case, because OnValueChanged is not going to refresh our object
    public void RefreshOnLayoutRebuild()
    {
        // Layout groups run before the forced rebuild, and content size fitters after it, so the
        // sizes are final when RefreshObjectPosition reads the rect height.
        foreach(var item in LayoutGroupsToRefresh)
        {
            item.CalculateLayoutInputHorizontal();
            item.CalculateLayoutInputVertical();
            item.SetLayoutHorizontal();
            item.SetLayoutVertical();
        }

        LayoutRebuilder.ForceRebuildLayoutImmediate(ItemToStickTo);

        foreach (var item in ContentSizeFittersToRefresh)
        {
            item.SetLayoutHorizontal();
            item.SetLayoutVertical();
        }
        RefreshObjectPosition();
    }

    private void OnDisable()
    {
        ReferenceScrollbar.onValueChanged.RemoveListener(OnScrollbarValueChanged);
    }

    private void OnScrollbarValueChanged(float a)
    {
        RefreshObjectPosition();
    }

    public void RefreshObjectPosition()
    {
        float rectHeight = ItemToStickTo.rect.height;
        // Top edge of ItemToStickTo; with InvertVertical the full height is added, e.g. y -50,
        // pivot 0.5, height 200 gives 250.
        float itemToStickToYPosition = ItemToStickTo.anchoredPosition.y + ItemToStickTo.pivot.y * rectHeight + (InvertVertical ? rectHeight : 0f);

        if (itemToStickToYPosition > 0f)
        {            
            ItemToSet.anchoredPosition = new Vector2(ItemToSet.anchoredPosition.x, -itemToStickToYPosition);
        }
        else
        {
            ItemToSet.anchoredPosition = new Vector2(ItemToSet.anchoredPosition.x, InitialAnchorValue);
        }        
    }        
}
