/*
 * Animates a RectTransform's width, either to an explicit ValueToSet or to fit a TextMeshPro
 * label. Fitting is armed by AnimateForTextWidth or ResetWidthAndBeginAnimation and disarmed by
 * ResetWidth. While it is armed, each new TextChanged string is written to the label, layouts are
 * rebuilt or requested, and the width is tweened to fit the new text. Every tween writes only
 * sizeDelta.x and goes through StartAnimation.
 */
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using VM;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;

public class PCUIDOTweenSmoothWidthTransition : PCUIDOTweenCustomBase
{
    [SerializeField]
    private float StartingWidth;
    [SerializeField]
    private TextMeshProUGUI TextToMatchWidth;
    [SerializeField]
    private RectTransform TextLayouterToRefresh;
    [SerializeField]
    private UnityEvent EventRequestLayouterRefresh;
    [SerializeField]
    private bool SendLayouterRefreshRequest;
    [SerializeField]
    private float TextToMatchWidthMargin = 10f;
    [SerializeField]
    private RectTransform MarginObjectRectTransform;
    private float _CurrentValue;
    private float _ValueToSet;
    private string _TextChanged;
    /// <summary>
    /// Set by AnimateForTextWidth and cleared by ResetWidth; while it is false, TextChanged only
    /// stores the string and leaves the label and width alone.
    /// </summary>
    private bool RefreshWidthAfterTextChange;
    [SerializeField]
    private RectTransform RectTransformToAnimate;
    public float ValueToSet
    {
        get
        {
            return _ValueToSet;
        }
        set
        {
            // Exact float comparison, so only an identical width and target skip the tween.
            if (!RectTransformToAnimate.rect.width.Equals(value) || !_ValueToSet.Equals(value))
            {
                _ValueToSet = value;
                Animate();
            }
        }
    }
    public string TextChanged
    {
        get
        {
            return _TextChanged;
        }
        set
        {
            if(_TextChanged != value)
            {
                _TextChanged = value;
                if (RefreshWidthAfterTextChange)
                {
                    TextToMatchWidth.text = value;
                    // Regenerates the mesh so the layout rebuild and the width measurement below
                    // see the new text.
                    TextToMatchWidth.ForceMeshUpdate();
                    if (TextLayouterToRefresh)
                    {
                        LayoutRebuilder.ForceRebuildLayoutImmediate(TextLayouterToRefresh);
                    }
                    if (SendLayouterRefreshRequest)
                    {
                        EventRequestLayouterRefresh?.Invoke();
                    }
                    AnimateForTextWidth();
                }
            }
        }
    }

    private void Animate()
    {
        TweenerCore<float, float, FloatOptions> Tween = DOTween.To(() => RectTransformToAnimate.rect.width, x =>
        {
            _CurrentValue = x;
            RectTransformToAnimate.sizeDelta = new Vector2(_CurrentValue, RectTransformToAnimate.sizeDelta.y);
        }, ValueToSet, AnimationTime);
        StartAnimation(Tween);
    }
    private void AnimateForTextWidth()
    {
        RefreshWidthAfterTextChange = true;
        TextToMatchWidth.ForceMeshUpdate();
        // The fit width is the smaller of the rendered bounds and the preferred width, plus the
        // margin object's width when it is active, plus TextToMatchWidthMargin. For bounds 120,
        // preferred 110, margin object 20 and margin 10, the target is 140.
        float PreferredWidth = Mathf.Min(TextToMatchWidth.bounds.size.x, TextToMatchWidth.preferredWidth);
        if (MarginObjectRectTransform && MarginObjectRectTransform.gameObject.activeSelf)
        {
            PreferredWidth += MarginObjectRectTransform.sizeDelta.x;
        }
        TweenerCore<float, float, FloatOptions> Tween = DOTween.To(() => RectTransformToAnimate.rect.width, x =>
        {
            _CurrentValue = x;
            RectTransformToAnimate.sizeDelta = new Vector2(_CurrentValue, RectTransformToAnimate.sizeDelta.y);
        }, PreferredWidth + TextToMatchWidthMargin, AnimationTime);
        StartAnimation(Tween);
    }
    /// <summary>
    /// Snaps to StartingWidth without a tween and stops later text changes from refitting.
    /// </summary>
    public void ResetWidth()
    {
        RectTransformToAnimate.sizeDelta = new Vector2(StartingWidth, RectTransformToAnimate.sizeDelta.y);
        RefreshWidthAfterTextChange = false;
    }
    /// <summary>
    /// Snaps to StartingWidth, then tweens from there to the fitted width, which also rearms
    /// refitting.
    /// </summary>
    public void ResetWidthAndBeginAnimation(float widthToSet)
    {
        ResetWidth();
        AnimateForTextWidth();
    }
}
