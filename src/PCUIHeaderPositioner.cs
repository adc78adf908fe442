using UnityEngine;
using VM;


/// <summary>
/// Use with PCUIAutoScrollableHeader to position vertical or horizontal scaled header
/// </summary>
public class PCUIHeaderPositioner : MonoBehaviour
{
	/// <summary>
	/// Use with PCUIAutoScrollableHeader to position vertical or horizontal header
	/// </summary>
	public void AdjustScaleOfChildren(float scale)
	{
		// Each child gets the inverse of the content scale. Example: at zoom 2 the children are
		// set to scale 0.5, so they stay the same size on screen.
		foreach (RectTransform child in transform)
		{
			child.localScale = Vector3.one / scale;
		}
	}
}
