// Stand-in for LeanTween (Dented Pixel): the ease types the game picks. Written for this project's
// stand-in engine.

/// <summary>
/// The ease of a LeanTween tween; tweens are linear unless set.
/// </summary>
public enum LeanTweenType
{
    linear,
    easeInBack
}
