/*
 * One wedge of the radial menu, drawn as two filled arc images on either side of its centre line,
 * with optional hover areas that follow the arcs. RedrawPiece fills and turns the arcs for the
 * wedge's angle, rotates the piece into its slot and counter-rotates the label containers. The
 * other members handle scale: the piece grows to ScaleForActiveState when highlighted and returns
 * to 1 otherwise. IsHighlightedFromTechNode acts as a lock that blocks the toggle-driven scale
 * changes, and disabling the piece clears both the lock and the scale.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using VM;
using Zenject;


public class PCUIRadialMenuPiece : MonoBehaviour
{
    [SerializeField]
    private Image LeftSideArc;

    [SerializeField]
    private Image RightSideArc;
    
    [SerializeField]
    private Image LeftSideHoverArea;
    
    [SerializeField]
    private Image RightSideHoverArea;
	
    [SerializeField]
    private float ScaleForActiveState = 1.1f;

    [SerializeField]
    private List<RectTransform> LabelWithIconContainers;

    [SerializeField]
    private Toggle ThisToggle;


    public bool IsHighlightedFromTechNode { get; set; }


    public void RedrawPiece(float angleCover, float separatorDistance, int index)
    {
	    // Half the wedge's angle after trimming it by the separatorDistance fraction; a fill of 1
	    // stands for 90 degrees. Example: 45 degrees and 0.05 give 21.375 degrees and a fill of
	    // 0.2375.
	    var leftAngle = (angleCover * (1f - separatorDistance) / 2f);
	    var fill = leftAngle / 90f;
	    LeftSideArc.fillAmount = fill;
	    RightSideArc.fillAmount = fill;

	    if (LeftSideHoverArea && RightSideHoverArea)
	    {
		    var leftSideHoverAreaRt = LeftSideHoverArea.GetComponent<RectTransform>();
		    var rightSideHoverAreaRt = RightSideHoverArea.GetComponent<RectTransform>();

		    // The hover areas turn the opposite way to the arcs below, by the same 90 - leftAngle,
		    // which is 68.625 in the example above.
		    leftSideHoverAreaRt.localEulerAngles = Vector3.forward * (90 - leftAngle);
		    rightSideHoverAreaRt.localEulerAngles = Vector3.back * (90 - leftAngle);
	    }

	    
	    var leftSideArcRt = LeftSideArc.GetComponent<RectTransform>();
	    var rightSideArcRt = RightSideArc.GetComponent<RectTransform>();
	    leftSideArcRt.localEulerAngles = Vector3.back * (90 - leftAngle);
	    rightSideArcRt.localEulerAngles = Vector3.forward * (90 - leftAngle);

	    // Example: index 2 with 45-degree wedges gives 21.375 + 90 = 111.375, applied clockwise
	    // through Vector3.back.
	    var rotationAngle = leftAngle + index * angleCover;
        RectTransform rt = gameObject.GetComponent<RectTransform>();
        rt.pivot = new Vector2(.5f, -separatorDistance);
        rt.localPosition = new Vector2(0f, 0f);
        rt.eulerAngles = Vector3.back * rotationAngle;
        // Labels get the same angle in the opposite direction, which counters the piece's
        // rotation.
        LabelWithIconContainers.ForEach(labelContainer => labelContainer.localEulerAngles = Vector3.forward * rotationAngle);
        // The piece ends with its pivot at the bottom centre on the parent's origin, so it turns
        // about the menu centre.
        rt.pivot = new Vector2(.5f, 0f);
        rt.localPosition = new Vector2(0f, 0f);
    }
    

    /// <summary>
    /// Example: a 200x100 rect with no rotation or scale, moved from pivot (0.5, 0) to (0.5, 0.3),
    /// gives a delta of (0, -30), so the position rises by 30 and the rect stays put.
    /// </summary>
    public void SetNewPivot(float x, float y)
    {
	    Vector2 pivot = new Vector2(x, y);

	    RectTransform rt = gameObject.GetComponent<RectTransform>();
	    
	    Vector3 deltaPosition = rt.pivot - pivot;    // get change in pivot
	    deltaPosition.Scale(rt.rect.size);        // apply sizing
	    deltaPosition.Scale(rt.localScale);       // apply scaling
	    deltaPosition = rt.localRotation * deltaPosition; // apply rotation

	    rt.pivot = pivot;                     // change the pivot
	    rt.localPosition -= deltaPosition;    // reverse the position change
    }
    

    public void SetScale(float symmetricalScale)
    {
	    // Z stays 1 so depth scaling is unaffected.
	    gameObject.GetComponent<RectTransform>().localScale = new Vector3(symmetricalScale, symmetricalScale, 1f);
    }
    

    public void SetScaleBasedOnIsOnState(bool active)
    {
        if (active)
        {
            SetScaleOn();
        }
        else
        {
            SetScaleOff();
        }
    }


    public void ResetScaleIfIsOff(Toggle toggle)
    {
	    // Shrinks back only when the passed toggle is off and the lock is not set; a null toggle
	    // does nothing.
	    if (toggle && !toggle.isOn && !IsHighlightedFromTechNode)
	    {
		    SetScaleOff();
	    }
    }
    

    public void SetScaleIfIsOff(Toggle toggle)
    {
	    // Grows an unselected, unlocked piece; the passed toggle is checked, not ThisToggle.
	    if (toggle && !toggle.isOn && !IsHighlightedFromTechNode)
        {
            SetScaleOn();
        }
    }
    

    public void SetScaleOnIfNotAlreadyHighlighted(bool active)
    {
        // The argument picks grow or shrink, but only for an unselected, unlocked piece.
        if (ThisToggle && !ThisToggle.isOn && !IsHighlightedFromTechNode)
        {
            SetScaleBasedOnIsOnState(active);
        }
    }
    
    
    public void SetScaleOnIfNotAlreadyHighlightedAndSetLock(bool active)
    {
        // The lock is set before the toggle check, so it holds even for a selected piece, whose
        // scale is left alone. Clearing it on an unselected piece shrinks it to 1.
        IsHighlightedFromTechNode = active;
        if (ThisToggle && !ThisToggle.isOn)
        {
            SetScaleBasedOnIsOnState(active);
        }
    }

    
    private void SetScaleOn()
    {
        SetScale(ScaleForActiveState);
    }


    private void SetScaleOff()
    {
        SetScale(1f);
    }


    private void OnDisable()
    {
        // A re-enabled piece starts unlocked and at normal size.
        IsHighlightedFromTechNode = false;
        SetScale(1f);
    }
}
