/*
 * Turns Unity UI select and deselect callbacks into inspector events. When
 * SpecificRectTransformToCall is set, selecting raises only EventSelectedWithSpecificRectTransform
 * with that transform. When UseOnlyForGamepad is true, both handlers return at once, so this
 * component raises none of its events.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

public class PCUISelectEventsComponent : MonoBehaviour, ISelectHandler, IDeselectHandler
{
    [SerializeField, Tooltip("Use this field to specify a RectTransform that needs to be invoked. When this object is set only EventSelectedWithSpecificRectTransform is being invoked.")]
    private RectTransform SpecificRectTransformToCall;

    public UnityEvent<BaseEventData> EventSelected;
    public UnityEvent<BaseEventData> EventDeselected;

    public UnityEvent<RectTransform> EventSelectedWithSpecificRectTransform;

    [SerializeField] private bool UseOnlyForGamepad = false;

    public void OnSelect(BaseEventData eventData)
    {
        if (UseOnlyForGamepad)
        {
            return;
        }

        if (!SpecificRectTransformToCall)
        {
            EventSelected?.Invoke(eventData);
        }
        else
        {
            EventSelectedWithSpecificRectTransform?.Invoke(SpecificRectTransformToCall);
        }
    }

    public void OnDeselect(BaseEventData eventData)
    {
        if (UseOnlyForGamepad)
        {
            return;
        }

        EventDeselected?.Invoke(eventData);
    }

    /// <summary>
    /// Passes null event data, so EventSelected listeners reached this way must accept null; it has
    /// no effect when UseOnlyForGamepad is set.
    /// </summary>
    public void InvokeOnSelectActions()
    {
        OnSelect(null);
    }
}
