// Stand-in for DOTween (Demigiant): the tween shortcuts on UI components (DOTween's UI module).
// Written for this project's stand-in engine.
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    /// <summary>
    /// Tweens of canvas group alpha, image alpha and slider value. The component is the tween's
    /// target: destroying it kills the tween.
    /// </summary>
    public static class DOTweenModuleUI
    {
        /// <summary>
        /// Fades the canvas group's alpha.
        /// </summary>
        public static TweenerCore<float, float, FloatOptions> DOFade(this CanvasGroup target, float endValue, float duration)
        {
            var tween = new TweenerCore<float, float, FloatOptions>(() => target.alpha, a => target.alpha = a, endValue, duration, TweenPlugins.FloatValue);
            tween.Target = target;
            return TweenManager.Add(tween);
        }

        /// <summary>
        /// Fades the image's alpha, leaving its red, green and blue as they are at each step.
        /// </summary>
        public static TweenerCore<Color, Color, ColorOptions> DOFade(this Image target, float endValue, float duration)
        {
            var color = target.color;
            var tween = new TweenerCore<Color, Color, ColorOptions>(
                () => target.color,
                c =>
                {
                    var current = target.color;
                    target.color = new Color(current.r, current.g, current.b, c.a);
                },
                new Color(color.r, color.g, color.b, endValue),
                duration,
                TweenPlugins.ColorValue);
            tween.Target = target;
            return TweenManager.Add(tween);
        }

        /// <summary>
        /// Moves the slider's value.
        /// </summary>
        public static TweenerCore<float, float, FloatOptions> DOValue(this Slider target, float endValue, float duration)
        {
            var tween = new TweenerCore<float, float, FloatOptions>(() => target.value, v => target.value = v, endValue, duration, TweenPlugins.FloatValue);
            tween.Target = target;
            return TweenManager.Add(tween);
        }
    }
}
