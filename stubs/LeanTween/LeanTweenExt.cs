// Stand-in for LeanTween (Dented Pixel): the tween shortcuts on components. Written for this
// project's stand-in engine.
using UnityEngine;

/// <summary>
/// LeanTween calls chained on the object they animate.
/// </summary>
public static class LeanTweenExt
{
    /// <summary>
    /// Tints the UI graphics of the rect transform and of its children; see <see cref="LeanTween.color"/>.
    /// </summary>
    public static LTDescr LeanColor(this RectTransform rectTransform, Color to, float time) => LeanTween.color(rectTransform, to, time);
}
