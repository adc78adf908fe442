// Stand-in for DOTween (Demigiant): creating tweens of any value and sequences. Written for this
// project's stand-in engine.
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;

namespace DG.Tweening
{
    /// <summary>
    /// Creates tweens, which start playing at once and are stepped by the engine loop each frame.
    /// </summary>
    public static class DOTween
    {
        /// <summary>
        /// Tweens the float behind a getter and a setter to an end value.
        /// </summary>
        public static TweenerCore<float, float, FloatOptions> To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration) =>
            TweenManager.Add(new TweenerCore<float, float, FloatOptions>(getter, setter, endValue, duration, TweenPlugins.FloatValue));

        /// <summary>
        /// Tweens the integer behind a getter and a setter to an end value, rounding each step.
        /// </summary>
        public static TweenerCore<int, int, NoOptions> To(DOGetter<int> getter, DOSetter<int> setter, int endValue, float duration) =>
            TweenManager.Add(new TweenerCore<int, int, NoOptions>(getter, setter, endValue, duration, TweenPlugins.IntValue));

        /// <summary>
        /// Creates an empty sequence to place tweens in.
        /// </summary>
        public static Sequence Sequence() => TweenManager.Add(new Sequence());
    }
}
