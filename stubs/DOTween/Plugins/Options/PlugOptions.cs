// Stand-in for DOTween (Demigiant): the option types that tag a tweener by the kind of value it
// animates. Written for this project's stand-in engine.
namespace DG.Tweening.Plugins.Options
{
    /// <summary>
    /// Tags a tweener of a float value; the game sets no float options.
    /// </summary>
    public struct FloatOptions
    {
    }

    /// <summary>
    /// Tags a tweener of a vector value; the game sets no vector options.
    /// </summary>
    public struct VectorOptions
    {
    }

    /// <summary>
    /// Tags a tweener of a colour value; the game sets no colour options.
    /// </summary>
    public struct ColorOptions
    {
    }

    /// <summary>
    /// Tags a tweener whose kind of value has no options (integers).
    /// </summary>
    public struct NoOptions
    {
    }
}
