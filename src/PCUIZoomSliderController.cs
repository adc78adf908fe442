/*
 * Links a slider and a zoomable scroll rect in both directions while enabled. Slider changes are
 * re-raised through EventSliderChangeDifference. Zoom changes set the slider with
 * SetValueWithoutNotify, so they do not come back as slider events.
 */
using PC.UI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class PCUIZoomSliderController : MonoBehaviour
{
    [SerializeField] private PCUIZoomableScrollRect ZoomableScrollRect;
    [SerializeField] private Slider Slider;

    [SerializeField] private UnityEvent<float> EventSliderChangeDifference;

    private void OnEnable()
    {
        Slider.onValueChanged.AddListener(this.InvokeEventSliderChangeDifference);
        ZoomableScrollRect.EventZoomValueChanged.AddListener(this.SetSliderValue);
    }

    /// <summary>
    /// Forwards the value supplied by onValueChanged unchanged.
    /// </summary>
    private void InvokeEventSliderChangeDifference(float difference)
    {
        EventSliderChangeDifference?.Invoke(difference);
    }

    private void SetSliderValue(float value)
    {
        Slider.SetValueWithoutNotify(value);
    }

    private void OnDisable()
    {
        Slider.onValueChanged.RemoveListener(this.InvokeEventSliderChangeDifference);
        ZoomableScrollRect.EventZoomValueChanged.RemoveListener(this.SetSliderValue);
    }
}
