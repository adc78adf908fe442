/*
 * Forces Unity UI layout to be recomputed on demand for a chosen set of layout groups, a root
 * RectTransform, content size fitters and a TextMeshPro text, each step switched by its own flag.
 * RefreshOnLayoutRebuild is the entry point: it either rebuilds right away or waits one frame
 * through a coroutine. RebuildLayouts always runs the steps in a fixed order: layout groups, then
 * the layout rebuilder on the root, then the fitters, then marking the text dirty.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using VM;


public class PCUIForceRebuildLayoutAndFitters : MonoBehaviour
{
	[SerializeField]
	private List<HorizontalOrVerticalLayoutGroup> LayoutGroupsToRefresh = new List<HorizontalOrVerticalLayoutGroup>();

	[SerializeField]
	private List<ContentSizeFitter> ContentSizeFittersToRefresh = new List<ContentSizeFitter>();
	
	[Tooltip("Perform LayoutRebuilder.ForceRebuildLayoutImmediate for the RectTransformToRefresh object")]
	[SerializeField]
	private bool RefreshRectTransformWithLayoutRebuilder = true;
	
	[SerializeField]
	private RectTransform RectTransformToRefresh;

	[SerializeField]
	private TextMeshProUGUI TextMeshToUpdate;

	[Tooltip("Perform HorizontalOrVerticalLayoutGroup.CalculateLayoutInput and HorizontalOrVerticalLayoutGroup.SetLayout for both horizontal and vertical layout objects from LayoutGroupsToRefresh list")]
	[SerializeField]
	private bool RefreshLayoutGroups;

	[Tooltip("Perform ContentSizeFitter.SetLayoutHorizontal and ContentSizeFitter.SetLayoutVertical for content size fitter objects from ContentSizeFittersToRefresh list")]
	[SerializeField]
	private bool RefreshContentSizeFitters;
	
	[SerializeField]
	private bool RefreshTextLayout;

	[SerializeField]
	private bool InvokeOneFrameDelayed;


	public void RebuildLayouts()
	{
		if (RefreshLayoutGroups)
		{
			foreach (HorizontalOrVerticalLayoutGroup layoutGroupToRefresh in LayoutGroupsToRefresh)
			{
				// Layout input (the preferred sizes) must be calculated before SetLayout uses it,
				// and the horizontal layout is set before the vertical input is calculated because
				// vertical sizes can depend on widths.
				layoutGroupToRefresh.CalculateLayoutInputHorizontal();
				layoutGroupToRefresh.SetLayoutHorizontal();

				layoutGroupToRefresh.CalculateLayoutInputVertical();
				layoutGroupToRefresh.SetLayoutVertical();
			}
		}

		if (RefreshRectTransformWithLayoutRebuilder)
		{
			// This step is on by default, unlike the other flags, so RectTransformToRefresh is
			// expected to be assigned unless the flag is cleared.
			LayoutRebuilder.ForceRebuildLayoutImmediate(RectTransformToRefresh);
		}

		if (RefreshContentSizeFitters)
		{
			foreach (ContentSizeFitter contentSizeFitterToRefresh in ContentSizeFittersToRefresh)
			{
				// Width is set before height so a fitter's vertical size can use the width it was
				// just given.
				contentSizeFitterToRefresh.SetLayoutHorizontal();
				contentSizeFitterToRefresh.SetLayoutVertical();
			}
		}

		if (RefreshTextLayout)
		{
			// This only marks the text for a layout rebuild; the relayout itself happens in
			// Unity's next layout pass, not inside this call.
			TextMeshToUpdate.SetLayoutDirty();
		}
	}

	public void RefreshOnLayoutRebuild()
	{
		// StartCoroutine cannot run on an inactive object, so an inactive object falls through to
		// an immediate rebuild even when the delay is requested.
		if (InvokeOneFrameDelayed && gameObject.activeInHierarchy)
		{
			StartCoroutine(DelayedRefresh());
			return;
		}

		RebuildLayouts();
	}

	private System.Collections.IEnumerator DelayedRefresh()
	{
		// Resumes on the next frame, so changes made earlier in this frame are in place before the
		// rebuild.
		yield return null;
		RebuildLayouts();
	}
}
