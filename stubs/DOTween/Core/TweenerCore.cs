// Stand-in for DOTween (Demigiant): the tweener of a value read and written through a getter and a
// setter. Written for this project's stand-in engine.
using DG.Tweening.Plugins.Options;

namespace DG.Tweening.Core
{
    /// <summary>
    /// Tweens the value behind a getter and a setter to an end value. The start value is read when
    /// the tween begins (after its delay) unless <c>From</c> fixed it; a speed-based tweener turns its
    /// duration, taken as units per second, into the time the distance needs.
    /// </summary>
    public class TweenerCore<T1, T2, TPlugOptions> : Tweener where TPlugOptions : struct
    {
        private readonly DOGetter<T1> Getter;
        private readonly DOSetter<T1> Setter;
        private readonly TweenPlugin<T1, T2> Plugin;
        private T2 StartValue;
        private T2 EndValue;
        private bool StartValueFixed;

        internal TweenerCore(DOGetter<T1> getter, DOSetter<T1> setter, T2 endValue, float duration, TweenPlugin<T1, T2> plugin)
        {
            Getter = getter;
            Setter = setter;
            EndValue = endValue;
            Duration = duration;
            Plugin = plugin;
        }

        internal override void Startup()
        {
            if (!StartValueFixed)
            {
                StartValue = Plugin.Read(Getter());
            }
            if (IsSpeedBased)
            {
                float speed = Duration;
                float distance = Plugin.Distance(StartValue, EndValue);
                Duration = distance == 0f ? 0f : distance / speed;
            }
        }

        internal override void Apply(float easedProgress) => Setter(Plugin.Evaluate(StartValue, EndValue, easedProgress));

        /// <summary>
        /// Makes the tween run from the given value to its end, showing the start at once.
        /// </summary>
        internal void SetFrom(T2 fromValue)
        {
            StartValue = fromValue;
            StartValueFixed = true;
            Apply(0f);
        }

        /// <summary>
        /// Makes the tween run from its end value back to the current one, showing the start at once.
        /// </summary>
        internal void SetFromCurrent()
        {
            T2 current = Plugin.Read(Getter());
            SetFrom(EndValue);
            EndValue = current;
        }
    }
}
