// Stand-in for DOTween (Demigiant): a tween of one value. Written for this project's stand-in engine.
using DG.Tweening.Core;

namespace DG.Tweening
{
    /// <summary>
    /// A tween that moves one value from a start to an end along its ease curve (OutQuad unless set).
    /// </summary>
    public abstract class Tweener : Tween
    {
        internal Tweener()
        {
            EaseType = Ease.OutQuad;
        }

        internal override void Render(float position, bool loopRestarted) =>
            Apply(EaseCurves.Evaluate(EaseType, Duration > 0f ? position / Duration : 1f));

        /// <summary>
        /// Writes the value at the given eased progress between the start (0) and the end (1).
        /// </summary>
        internal abstract void Apply(float easedProgress);
    }
}
