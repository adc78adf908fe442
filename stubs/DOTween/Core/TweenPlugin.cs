// Stand-in for DOTween (Demigiant): how each kind of value is read, interpolated and measured.
// Written for this project's stand-in engine.
using System;

namespace DG.Tweening.Core
{
    /// <summary>
    /// The arithmetic of one kind of tweened value: turning what the getter returns into a start
    /// value, the value at a progress between start and end, and the distance a speed-based tween covers.
    /// </summary>
    internal sealed class TweenPlugin<T1, T2>
    {
        internal readonly Func<T1, T2> Read;
        internal readonly Func<T2, T2, float, T1> Evaluate;
        internal readonly Func<T2, T2, float> Distance;

        internal TweenPlugin(Func<T1, T2> read, Func<T2, T2, float, T1> evaluate, Func<T2, T2, float> distance)
        {
            Read = read;
            Evaluate = evaluate;
            Distance = distance;
        }
    }
}
