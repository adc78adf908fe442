/*
 * Flips the attached Image between upright and upside down on each Rotate180Degrees call, and can
 * undo the flip and set a linked Toggle when disabled.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class PCUIImageRotator : MonoBehaviour
{
    Image Image;
    RectTransform RectTransform;
    [SerializeField]  public bool ResetOnDisable=true;
    [SerializeField]  public bool ToggleOnAfterReset=true;
    [SerializeField] public Toggle Toggle;
    bool IsRotated;


    private void OnEnable()
    {
        // Both references are fetched again on every enable, and OnDisable uses the RectTransform
        // found here.
        Image = GetComponent<Image>();
        RectTransform = Image.GetComponent<RectTransform>();
    }

    public void Rotate180Degrees()
    {
        if (IsRotated)
        {
            RectTransform.rotation = Quaternion.identity;
            IsRotated = false;
        }
        else
        {
            // A quaternion (x 0, y 0, z 1, w 0) is a half turn about Z, so the image shows upside
            // down within the canvas plane.
            RectTransform.rotation = new Quaternion(0, 0, 1, 0);
            IsRotated = true;
        }
    }

    public void OnDisable()
    {
        if (ResetOnDisable)
        {
            RectTransform.rotation = Quaternion.identity;
            IsRotated = false;
            if (Toggle)
            {
                Toggle.isOn = ToggleOnAfterReset;
            }
        }
    }
}
