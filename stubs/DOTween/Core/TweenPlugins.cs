// Stand-in for DOTween (Demigiant): the value kinds the game tweens. Written for this project's
// stand-in engine.
using System;
using UnityEngine;

namespace DG.Tweening.Core
{
    /// <summary>
    /// The float, int, vector and colour arithmetic of tweens. Progress may leave 0..1 (back and
    /// elastic eases), so the values are extrapolated, not clamped.
    /// </summary>
    internal static class TweenPlugins
    {
        internal static readonly TweenPlugin<float, float> FloatValue = new TweenPlugin<float, float>(
            v => v,
            (a, b, t) => a + (b - a) * t,
            (a, b) => Math.Abs(b - a));

        internal static readonly TweenPlugin<int, int> IntValue = new TweenPlugin<int, int>(
            v => v,
            (a, b, t) => (int)Math.Round(a + (b - a) * (double)t),
            (a, b) => Math.Abs(b - a));

        internal static readonly TweenPlugin<Vector3, Vector3> VectorValue = new TweenPlugin<Vector3, Vector3>(
            v => v,
            (a, b, t) => new Vector3(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t),
            (a, b) => (float)Math.Sqrt((b.x - a.x) * (b.x - a.x) + (b.y - a.y) * (b.y - a.y) + (b.z - a.z) * (b.z - a.z)));

        internal static readonly TweenPlugin<Color, Color> ColorValue = new TweenPlugin<Color, Color>(
            v => v,
            (a, b, t) => new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t),
            (a, b) => Math.Max(Math.Max(Math.Abs(b.r - a.r), Math.Abs(b.g - a.g)), Math.Max(Math.Abs(b.b - a.b), Math.Abs(b.a - a.a))));
    }
}
