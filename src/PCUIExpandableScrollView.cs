/*
 * Sizes a scroll view inside a vertical layout so that it grows with its content but stops at the
 * height the parent has left after its fixed-height children. UpdateSize does all the work and has
 * to be called whenever the content or sibling sizes change, because nothing here calls it on its
 * own.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(LayoutElement), typeof(ScrollRect))]
public class PCUIExpandableScrollView : MonoBehaviour
{
    private List<RectTransform> OtherRectTransforms = new List<RectTransform>();
    
    private VerticalLayoutGroup ParentLayoutGroup;
    private LayoutElement MyLayoutElement;
    private ScrollRect ScrollRect;
    
    public void UpdateSize()
    {
        OtherRectTransforms.Clear();
        ScrollRect = GetComponent<ScrollRect>();
        MyLayoutElement = GetComponent<LayoutElement>();
        var listHeights = 0;
        var parentHeight = Mathf.FloorToInt(transform.parent.GetComponent<RectTransform>().rect.height);
        ParentLayoutGroup = transform.parent.GetComponent<VerticalLayoutGroup>();
        
        foreach (RectTransform child in this.transform.parent)
        {
            OtherRectTransforms.Add(child);
        }
        
        foreach (var rectTransform in OtherRectTransforms)
        {
            var layoutElement = rectTransform.GetComponent<LayoutElement>() ?? rectTransform.GetComponent<LayoutElement>();

            // Siblings that ignore layout or flex in height take no fixed space, so they are
            // skipped.
            if (layoutElement && (layoutElement.ignoreLayout || layoutElement.flexibleHeight > 0)) continue;

            listHeights += Mathf.FloorToInt(rectTransform.GetComponent<RectTransform>().rect.height);
        }
        
        // The parent's children include this object, so its own height is taken back out of the
        // sum.
        listHeights -= Mathf.FloorToInt(this.GetComponent<RectTransform>().rect.height);
        
        // Example: with a parent of 600 and siblings of 100 and 50, 450 is left. Content of 800
        // gives a preferred height of 450 and the view scrolls; content of 300 gives 300.
        var finalHeight = parentHeight - listHeights;

        //Set ScrollView height

        MyLayoutElement.preferredHeight = ScrollRect.content.rect.height > finalHeight ? finalHeight : ScrollRect.content.rect.height;
    }
}
