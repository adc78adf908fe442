/*
 * Clamps the measured height of ReferenceHeight to the MinHeight–MaxHeight range and sends the
 * result through EventSetHeight. It can also write that height straight into another
 * RectTransform. RefreshHeightAndRebuildLayout rebuilds the layout first, so the measured height
 * reflects the current content.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using VM;


public class PCUIBindHeight : MonoBehaviour
{
    [SerializeField]
	public RectTransform ReferenceHeight;

	[SerializeField]
	public UnityEvent<float> EventSetHeight;

	[SerializeField]
	private bool SetHeightImmediately;

	[SerializeField]
	public RectTransform RectTransformToSetImmediately;

    [SerializeField]
    public int MaxHeight= 1300;

    [SerializeField]
    public int MinHeight = 650;

    public void RefreshHeightAndRebuildLayout()
    {
        // refresh content within layout groups
        LayoutRebuilder.ForceRebuildLayoutImmediate(ReferenceHeight);
        
        RefreshHeight();
    }
    public void RefreshHeight()
	{
		float newScrollRectContentHeight;
        // Example with the defaults 650 and 1300: a measured 1500 gives 1300, 400 gives 650, and
        // 900 passes through unchanged.
        if (ReferenceHeight.rect.height >= MaxHeight)
        {
            EventSetHeight?.Invoke(MaxHeight);
            newScrollRectContentHeight = MaxHeight;
        }
        else if (ReferenceHeight.rect.height <= MinHeight)
        {
            EventSetHeight?.Invoke(MinHeight);
            newScrollRectContentHeight = MinHeight;
        }
        else
        {
            EventSetHeight?.Invoke(ReferenceHeight.rect.height);
            newScrollRectContentHeight = ReferenceHeight.rect.height;
        }
		
		if (SetHeightImmediately && RectTransformToSetImmediately)
		{
			// Only sizeDelta.y changes, and it equals the height only when the target's vertical
			// anchors coincide.
			RectTransformToSetImmediately.sizeDelta = new Vector2(RectTransformToSetImmediately.sizeDelta.x, newScrollRectContentHeight);
		}
	}
}
