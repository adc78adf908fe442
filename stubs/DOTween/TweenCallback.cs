// Stand-in for DOTween (Demigiant): the callback type of tweens. Written for this project's stand-in
// engine.
namespace DG.Tweening
{
    /// <summary>
    /// A callback a tween raises at a moment of its life (start, step complete, complete).
    /// </summary>
    public delegate void TweenCallback();
}
