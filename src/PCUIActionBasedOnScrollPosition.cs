/*
 * Moves ItemToSet vertically to follow a scrollbar when the content is taller than its visible
 * area, and hides ItemToSet when the content fits. RefreshPosition attaches the scrollbar
 * listener. OnDisable detaches it, so RefreshPosition has to be called again after the component
 * is re-enabled.
 */
using UnityEngine;
using UnityEngine.UI;

public class PCUIActionBasedOnScrollPosition : MonoBehaviour
{
    [SerializeField]
    private Scrollbar ReferenceScrollbar;
    [SerializeField]
    private RectTransform VisibleRect;
    [SerializeField]
    private RectTransform WholeScrollRect;
    [SerializeField]
    private RectTransform ItemToSet;
    [SerializeField]
    private float BottomOffset = 0;

    public void RefreshPosition()
    {
        float actualContentHeight = WholeScrollRect.rect.height;
        float actualVisibleRectHeight = VisibleRect.rect.height;
        
        if (actualContentHeight > actualVisibleRectHeight)
        {
            ReferenceScrollbar.onValueChanged.AddListener(OnScrollbarValueChanged);            
            // Places the item straight away rather than waiting for the next scroll change.
            OnScrollbarValueChanged(ReferenceScrollbar.value);                        
            ItemToSet.gameObject.SetActive(true);
        }
        else
        {
            ItemToSet.gameObject.SetActive(false);
        }
    }
    
    private void OnDisable()
    {
        ReferenceScrollbar.onValueChanged.RemoveListener(OnScrollbarValueChanged);
    }
    
    private void OnScrollbarValueChanged(float scrollValue)
    {        
        float actualContentHeight = WholeScrollRect.rect.height;
        float actualVisibleRectHeight = VisibleRect.rect.height;
        
        // This reduces to (content - visible) * scrollValue. Example: content 1000 and visible 400
        // give 0 at value 0 and 600 at value 1.
        float actualScrollValue = (actualContentHeight) * scrollValue + (1-scrollValue)*actualVisibleRectHeight - actualVisibleRectHeight;
        
        // Continuing that example with no offset, y is -1000 at value 0 and -400 at value 1.
        ItemToSet.anchoredPosition = new Vector2(ItemToSet.anchoredPosition.x, actualScrollValue - actualContentHeight + BottomOffset);        
    }
}
