// Stand-in for DOTween (Demigiant): the ease equations. Written for this project's stand-in engine.
using System;

namespace DG.Tweening.Core
{
    /// <summary>
    /// Maps the linear progress of a tween (0 to 1) onto its ease curve. Back and elastic curves
    /// leave the 0..1 range on purpose.
    /// </summary>
    internal static class EaseCurves
    {
        /// <summary>
        /// These overshoot and period values are fixed here, whereas DOTween lets each tween pass
        /// its own overshoot or amplitude and period to SetEase.
        /// </summary>
        private const float BackOvershoot = 1.70158f;
        private const float ElasticPeriod = 0.3f;
        private const float HalfPi = (float)(Math.PI / 2);

        internal static float Evaluate(Ease ease, float t)
        {
            if (t <= 0f)
            {
                return 0f;
            }
            if (t >= 1f)
            {
                return 1f;
            }
            switch (ease)
            {
                case Ease.Linear:
                    return t;
                case Ease.InSine:
                    return 1f - (float)Math.Cos(t * HalfPi);
                case Ease.OutSine:
                    return (float)Math.Sin(t * HalfPi);
                case Ease.InOutSine:
                    return (1f - (float)Math.Cos(t * Math.PI)) / 2f;
                case Ease.InQuad:
                    return In(t, 2);
                case Ease.InOutQuad:
                    return InOut(t, 2);
                case Ease.InCubic:
                    return In(t, 3);
                case Ease.OutCubic:
                    return Out(t, 3);
                case Ease.InOutCubic:
                    return InOut(t, 3);
                case Ease.InQuart:
                    return In(t, 4);
                case Ease.OutQuart:
                    return Out(t, 4);
                case Ease.InOutQuart:
                    return InOut(t, 4);
                case Ease.InQuint:
                    return In(t, 5);
                case Ease.OutQuint:
                    return Out(t, 5);
                case Ease.InOutQuint:
                    return InOut(t, 5);
                case Ease.InExpo:
                    return (float)Math.Pow(2, 10 * (t - 1));
                case Ease.OutExpo:
                    return 1f - (float)Math.Pow(2, -10 * t);
                case Ease.InOutExpo:
                    return t < 0.5f ? (float)Math.Pow(2, 20 * t - 10) / 2f : (2f - (float)Math.Pow(2, -20 * t + 10)) / 2f;
                case Ease.InCirc:
                    return 1f - (float)Math.Sqrt(1 - t * t);
                case Ease.OutCirc:
                    return (float)Math.Sqrt(1 - (t - 1) * (t - 1));
                case Ease.InOutCirc:
                    return t < 0.5f
                        ? (1f - (float)Math.Sqrt(1 - 4 * t * t)) / 2f
                        : ((float)Math.Sqrt(1 - (2 * t - 2) * (2 * t - 2)) + 1f) / 2f;
                case Ease.InElastic:
                    return 1f - OutElastic(1f - t);
                case Ease.OutElastic:
                    return OutElastic(t);
                case Ease.InOutElastic:
                    return t < 0.5f ? (1f - OutElastic(1f - 2 * t)) / 2f : (1f + OutElastic(2 * t - 1)) / 2f;
                case Ease.InBack:
                    return InBack(t);
                case Ease.OutBack:
                    return 1f - InBack(1f - t);
                case Ease.InOutBack:
                    return t < 0.5f ? InBack(2 * t) / 2f : (2f - InBack(2f - 2 * t)) / 2f;
                case Ease.InBounce:
                    return 1f - OutBounce(1f - t);
                case Ease.OutBounce:
                    return OutBounce(t);
                case Ease.InOutBounce:
                    return t < 0.5f ? (1f - OutBounce(1f - 2 * t)) / 2f : (1f + OutBounce(2 * t - 1)) / 2f;
                default:
                    // Eases without a case above, OutQuad among them, all get the OutQuad curve
                    // here, while DOTween gives its other eases, such as the Flash ones, their own
                    // curves.
                    return Out(t, 2);
            }
        }

        private static float In(float t, int power) => (float)Math.Pow(t, power);

        private static float Out(float t, int power) => 1f - (float)Math.Pow(1 - t, power);

        private static float InOut(float t, int power) =>
            t < 0.5f ? (float)Math.Pow(2, power - 1) * (float)Math.Pow(t, power) : 1f - (float)Math.Pow(2 - 2 * t, power) / 2f;

        private static float InBack(float t) => t * t * ((BackOvershoot + 1f) * t - BackOvershoot);

        private static float OutElastic(float t) =>
            (float)(Math.Pow(2, -10 * t) * Math.Sin((t - ElasticPeriod / 4f) * (2 * Math.PI) / ElasticPeriod) + 1);

        private static float OutBounce(float t)
        {
            const float n = 7.5625f;
            const float d = 2.75f;
            if (t < 1f / d)
            {
                return n * t * t;
            }
            if (t < 2f / d)
            {
                t -= 1.5f / d;
                return n * t * t + 0.75f;
            }
            if (t < 2.5f / d)
            {
                t -= 2.25f / d;
                return n * t * t + 0.9375f;
            }
            t -= 2.625f / d;
            return n * t * t + 0.984375f;
        }
    }
}
