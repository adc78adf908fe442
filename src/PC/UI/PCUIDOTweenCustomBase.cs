/*
 * Holds inspector settings for DOTween animations and applies them to a tween that a subclass
 * creates and passes in. StartAnimation attaches callbacks that raise EventOnStart and
 * EventOnComplete. StartAnimationWithNoEvents applies the same ease, update mode, delay, loop
 * count and speed-based flag without any callbacks. The helper overloads return the same tween, so
 * the callers can keep chaining settings on it.
 */
using DG.Tweening;
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Object = UnityEngine.Object;

    /// <summary>
    /// setup to run dotween animations
    /// </summary>
    public class PCUIDOTweenCustomBase : MonoBehaviour
    {
        [SerializeField]
        protected float AnimationTime;

        [SerializeField]
        protected float AnimationStartDelay;

        [SerializeField]
        protected bool IgnoreTimeScale;

        [SerializeField]
        protected int Loops = 1;

        [SerializeField]
        protected bool SpeedBased;

        [SerializeField]
        protected Ease AnimationCurve;

        [SerializeField]
        protected UnityEvent EventOnComplete;
        [SerializeField]
        protected UnityEvent EventOnStart;

        /// <summary>
        /// Loops defaults to 1, a single play; with SpeedBased on, DOTween reads AnimationTime as a
        /// speed in units per second rather than a duration in seconds.
        /// </summary>
        protected void StartAnimation(Tween doTweenObject)
        {
            CallTweenWithProperties(doTweenObject,
                                       AnimationCurve,
                                       IgnoreTimeScale,
                                       AnimationStartDelay,
                                       () => EventOnComplete?.Invoke(),
                                       () => EventOnStart?.Invoke())
                                    .SetDelay(AnimationStartDelay)
                                    .SetLoops(Loops)
                                    .SetSpeedBased(SpeedBased);
        }

        protected void StartAnimationWithNoEvents(Tween doTweenObject)
        {
            CallTweenWithProperties(doTweenObject, AnimationCurve, IgnoreTimeScale, AnimationStartDelay)
                            .SetDelay(AnimationStartDelay)
                            .SetLoops(Loops)
                            .SetSpeedBased(SpeedBased);
        }

        #region Private Methods

        /// <summary>
        /// SetUpdate(true) makes the tween run on unscaled time, so it keeps playing while
        /// Time.timeScale is zero. The callbacks invoke the passed actions directly, so both
        /// actions must be non-null when the tween starts or completes; StartAnimation always
        /// passes lambdas.
        /// </summary>
        private static T CallTweenWithProperties<T>(T t, Ease animationCurve, bool ignoreTimeScale, float animationStartDelay, Action onCompleteAction, Action onStartAction) where T : Tween
        {
            t
            .SetUpdate(ignoreTimeScale)
            .SetEase(animationCurve)
            .OnComplete(() => onCompleteAction.Invoke())
            .OnStart(() => onStartAction.Invoke())
            .SetDelay(animationStartDelay);

            return t;
        }

        /// <summary>
        /// Same as the overload above, but it leaves any start and complete callbacks already on
        /// the tween untouched.
        /// </summary>
        private static T CallTweenWithProperties<T>(T t, Ease animationCurve, bool ignoreTimeScale, float animationStartDelay) where T : Tween
        {
            t
            .SetUpdate(ignoreTimeScale)
            .SetEase(animationCurve)
            .SetDelay(animationStartDelay);

            return t;
        }

        #endregion
    }
