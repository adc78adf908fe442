using System;
using DG.Tweening;

namespace PC.Utils
{
    /// <summary>
    /// Fades a value in to its maximum or out to nothing over the set durations (unscaled
    /// time), calling back as a fade begins, with each value on its way, and when it ends; a
    /// new fade or a cancel stops the one under way.
    /// </summary>
    public class FadeHandler
    {
        private float FadeInDuration;
        private float FadeOutDuration;
        private float MaxValue;
        private float TargetValue;
        private Tween ActiveFade;

        public float Value { get; private set; }

        public void Initialize(float fadeInDuration, float fadeOutDuration, float maxValue)
        {
            FadeInDuration = fadeInDuration;
            FadeOutDuration = fadeOutDuration;
            MaxValue = maxValue;
        }

        /// <summary>
        /// The value the last fade goes to.
        /// </summary>
        public float GetTargetValue() => TargetValue;

        public void FadeIn(Action onFadingBegin = null, Action<float> onFadingUpdate = null, Action onFadingFinish = null) =>
            Fade(MaxValue, FadeInDuration, onFadingBegin, onFadingUpdate, onFadingFinish);

        public void FadeOut(Action<float> onFadingUpdate = null, Action onFadingFinish = null) =>
            Fade(0f, FadeOutDuration, null, onFadingUpdate, onFadingFinish);

        public void CancelAllFades()
        {
            if (ActiveFade != null)
            {
                ActiveFade.Kill();
                ActiveFade = null;
            }
        }

        private void Fade(float target, float duration, Action onBegin, Action<float> onUpdate, Action onFinish)
        {
            CancelAllFades();
            TargetValue = target;
            onBegin?.Invoke();
            if (duration <= 0f)
            {
                Value = target;
                onUpdate?.Invoke(Value);
                onFinish?.Invoke();
                return;
            }
            ActiveFade = DOTween.To(() => Value, v =>
                {
                    Value = v;
                    onUpdate?.Invoke(v);
                }, target, duration)
                .SetUpdate(true)
                .OnComplete(() =>
                {
                    ActiveFade = null;
                    onFinish?.Invoke();
                });
        }
    }
}
