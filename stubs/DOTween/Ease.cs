// Stand-in for DOTween (Demigiant): the ease curves a tween can follow. Written for this project's
// stand-in engine.
namespace DG.Tweening
{
    /// <summary>
    /// The shape of a tween's progress over its duration, in DOTween's order so that serialized
    /// values keep their meaning. <see cref="Unset"/> eases as <see cref="OutQuad"/>, DOTween's default.
    /// </summary>
    public enum Ease
    {
        Unset = 0,
        Linear,
        InSine,
        OutSine,
        InOutSine,
        InQuad,
        OutQuad,
        InOutQuad,
        InCubic,
        OutCubic,
        InOutCubic,
        InQuart,
        OutQuart,
        InOutQuart,
        InQuint,
        OutQuint,
        InOutQuint,
        InExpo,
        OutExpo,
        InOutExpo,
        InCirc,
        OutCirc,
        InOutCirc,
        InElastic,
        OutElastic,
        InOutElastic,
        InBack,
        OutBack,
        InOutBack,
        InBounce,
        OutBounce,
        InOutBounce
    }
}
