// Stand-in for DOTween (Demigiant): the getter and setter through which a tween reads and writes
// the value it animates. Written for this project's stand-in engine.
namespace DG.Tweening.Core
{
    /// <summary>
    /// Reads the current value of what a tween animates.
    /// </summary>
    public delegate T DOGetter<out T>();

    /// <summary>
    /// Writes the value a tween computed for the frame.
    /// </summary>
    public delegate void DOSetter<in T>(T pNewValue);
}
