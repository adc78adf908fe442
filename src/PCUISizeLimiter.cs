/*
 * Caps the width of one label so that it and a neighbouring dynamic label fit in the parent
 * container together with a fixed offset. TextMeshPro text changes on either label set a flag, and
 * LateUpdate applies the resize at most once per frame.
 */
using TMPro;
using UnityEngine;

public class PCUISizeLimiter : MonoBehaviour
{
    [SerializeField] private RectTransform ParentContainer;
    [SerializeField] private float AdditionalOffset = 102.0f;

    [SerializeField] private TextMeshProUGUI DynamicLabel;
    [SerializeField] private RectTransform LimitedLabel;
    [SerializeField] private TextMeshProUGUI LimitedLabelTextField;

    private bool RequestRefresh = false;

    private float MaxWidth => ParentContainer.rect.width;
    private float DynamicWidth => DynamicLabel.preferredWidth;
    /// <summary>
    /// Room left for the limited label; e.g. parent 600, dynamic label 200 and offset 102 leave
    /// 298.
    /// </summary>
    private float MaxPossibleWidth => MaxWidth - DynamicWidth - AdditionalOffset;
    private void SetWidthLimited()
    {
        float limitedWidth = LimitedLabelTextField.preferredWidth;
        // The new width is the smaller of the text's preferred width and the room left; the
        // current height is kept.
        if (limitedWidth > MaxPossibleWidth)
        {
            LimitedLabel.sizeDelta = new Vector2(MaxPossibleWidth, LimitedLabel.rect.height);
        }
        else
        {
            LimitedLabel.sizeDelta = new Vector2(limitedWidth, LimitedLabel.rect.height);
        }
    }

    void ON_TEXT_CHANGED(Object obj)
    {
        // TEXT_CHANGED_EVENT fires for every TextMeshPro object, so only the two labels this
        // component watches request a refresh.
        if (obj == DynamicLabel || obj == LimitedLabelTextField)
        {
            RequestRefresh = true;
        }
    }

    private void OnEnable()
    {
        TMPro_EventManager.TEXT_CHANGED_EVENT.Add(ON_TEXT_CHANGED);
        // Refreshes on enable because text changes made while disabled were not observed, the
        // listener being removed in OnDisable.
        RequestRefresh = true;
    }

    private void OnDisable()
    {
        TMPro_EventManager.TEXT_CHANGED_EVENT.Remove(ON_TEXT_CHANGED);
    }

    private void LateUpdate()
    {
        if (RequestRefresh)
        {
            RequestRefresh = false;
            SetWidthLimited();
        }
    }
}
