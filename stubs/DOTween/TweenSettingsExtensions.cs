// Stand-in for DOTween (Demigiant): the chained settings of tweens and sequences. Written for this
// project's stand-in engine.
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;

namespace DG.Tweening
{
    /// <summary>
    /// Settings chained on a tween as it is created. Delay, loops and speed-based timing are fixed
    /// once the tween has had its first update; the ease, time mode and callbacks can change any time.
    /// </summary>
    public static class TweenSettingsExtensions
    {
        /// <summary>
        /// Waits the given seconds before the tween begins.
        /// </summary>
        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            if (t.Active && !t.CreationLocked)
            {
                t.Delay = delay;
            }
            return t;
        }

        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            t.EaseType = ease;
            return t;
        }

        /// <summary>
        /// Plays the tween the given number of times (-1: without end), each time from its start.
        /// </summary>
        public static T SetLoops<T>(this T t, int loops) where T : Tween
        {
            if (t.Active && !t.CreationLocked)
            {
                t.Loops = loops < 0 ? -1 : loops == 0 ? 1 : loops;
            }
            return t;
        }

        /// <summary>
        /// With true, the tween runs on unscaled time, so it plays on while the time scale is 0.
        /// </summary>
        public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween
        {
            t.IsIndependentUpdate = isIndependentUpdate;
            return t;
        }

        /// <summary>
        /// With true, the tween's duration is read as units per second of its value.
        /// </summary>
        public static T SetSpeedBased<T>(this T t, bool isSpeedBased) where T : Tween
        {
            if (t.Active && !t.CreationLocked && t is Tweener)
            {
                t.IsSpeedBased = isSpeedBased;
            }
            return t;
        }

        /// <summary>
        /// Called once, when the tween begins after its delay.
        /// </summary>
        public static T OnStart<T>(this T t, TweenCallback action) where T : Tween
        {
            t.OnStartCallback = action;
            return t;
        }

        /// <summary>
        /// Called each time a loop of the tween ends, the last one included.
        /// </summary>
        public static T OnStepComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            t.OnStepCompleteCallback = action;
            return t;
        }

        /// <summary>
        /// Called when the tween has played all its loops; it replaces any earlier callback.
        /// </summary>
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            t.OnCompleteCallback = action;
            return t;
        }

        /// <summary>
        /// Runs the tween from its given end value to the current value, which it shows at once.
        /// </summary>
        public static TweenerCore<T1, T2, TPlugOptions> From<T1, T2, TPlugOptions>(this TweenerCore<T1, T2, TPlugOptions> t)
            where TPlugOptions : struct
        {
            if (t.Active && !t.CreationLocked)
            {
                t.SetFromCurrent();
            }
            return t;
        }

        /// <summary>
        /// Runs the tween from the given value, which it shows at once, to its end value.
        /// </summary>
        public static TweenerCore<T1, T2, TPlugOptions> From<T1, T2, TPlugOptions>(this TweenerCore<T1, T2, TPlugOptions> t, T2 fromValue)
            where TPlugOptions : struct
        {
            if (t.Active && !t.CreationLocked)
            {
                t.SetFrom(fromValue);
            }
            return t;
        }

        /// <summary>
        /// Runs a vector tween (a scale) from the given value on all three axes.
        /// </summary>
        public static TweenerCore<Vector3, Vector3, VectorOptions> From(this TweenerCore<Vector3, Vector3, VectorOptions> t, float fromValue) =>
            t.From(new Vector3(fromValue, fromValue, fromValue));

        /// <summary>
        /// Places a tween on the sequence's timeline at the given time; the sequence drives it from then on.
        /// </summary>
        public static Sequence Insert(this Sequence s, float atPosition, Tween t)
        {
            if (s.Active && !s.CreationLocked && t != null && t.Active && !t.CreationLocked && t.Parent == null && t != s)
            {
                s.Place(atPosition, t);
            }
            return s;
        }
    }
}
