// Stand-in for DOTween (Demigiant): the list of playing tweens, stepped once a frame by the engine
// loop. Written for this project's stand-in engine.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening.Core
{
    /// <summary>
    /// Holds the tweens that play on their own and advances them after the scripts' Update, each on
    /// scaled or unscaled time as it was set. As DOTween's safe mode does, a tween whose target was
    /// destroyed, or whose getter or setter throws, is killed.
    /// </summary>
    internal static class TweenManager
    {
        private static readonly List<Tween> Tweens = new List<Tween>();

        static TweenManager()
        {
            EngineLoop.TweenStep += Step;
        }

        internal static T Add<T>(T tween) where T : Tween
        {
            Tweens.Add(tween);
            return tween;
        }

        internal static void Remove(Tween tween) => Tweens.Remove(tween);

        internal static int KillByTarget(object target)
        {
            var killed = Tweens.FindAll(t => t.Active && t.Parent == null && Equals(t.Target, target));
            killed.ForEach(t => t.Terminate());
            return killed.Count;
        }

        private static void Step(float deltaTime, float unscaledDeltaTime)
        {
            foreach (var tween in Tweens.ToArray())
            {
                if (!tween.Active)
                {
                    continue;
                }
                if (tween.Target is UnityEngine.Object target && !target)
                {
                    tween.Terminate();
                    continue;
                }
                try
                {
                    tween.Update(tween.IsIndependentUpdate ? unscaledDeltaTime : deltaTime);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    tween.Terminate();
                }
            }
            Tweens.RemoveAll(t => !t.Active);
        }
    }
}
