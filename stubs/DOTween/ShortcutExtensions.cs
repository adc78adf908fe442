// Stand-in for DOTween (Demigiant): the tween shortcuts on transforms. Written for this project's
// stand-in engine.
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;

namespace DG.Tweening
{
    /// <summary>
    /// Tweens of a transform's placement. The transform is the tween's target: destroying it kills the tween.
    /// </summary>
    public static class ShortcutExtensions
    {
        /// <summary>
        /// Moves the transform to a world position.
        /// </summary>
        public static TweenerCore<Vector3, Vector3, VectorOptions> DOMove(this Transform target, Vector3 endValue, float duration) =>
            Shortcut(target, () => target.position, v => target.position = v, endValue, duration);

        /// <summary>
        /// Moves the transform to a position in its parent's space.
        /// </summary>
        public static TweenerCore<Vector3, Vector3, VectorOptions> DOLocalMove(this Transform target, Vector3 endValue, float duration) =>
            Shortcut(target, () => target.localPosition, v => target.localPosition = v, endValue, duration);

        /// <summary>
        /// Scales the transform to the same local scale on all three axes.
        /// </summary>
        public static TweenerCore<Vector3, Vector3, VectorOptions> DOScale(this Transform target, float endValue, float duration) =>
            Shortcut(target, () => target.localScale, v => target.localScale = v, new Vector3(endValue, endValue, endValue), duration);

        /// <summary>
        /// Kills every tween whose target is this component, without their complete callbacks.
        /// </summary>
        public static int DOKill(this Component target) => TweenManager.KillByTarget(target);

        private static TweenerCore<Vector3, Vector3, VectorOptions> Shortcut(Transform target, DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration)
        {
            var tween = new TweenerCore<Vector3, Vector3, VectorOptions>(getter, setter, endValue, duration, TweenPlugins.VectorValue);
            tween.Target = target;
            return TweenManager.Add(tween);
        }
    }
}
