// Stand-in for DOTween (Demigiant): a timeline of tweens played as one. Written for this project's
// stand-in engine.
using System;
using System.Collections.Generic;
using DG.Tweening.Core;

namespace DG.Tweening
{
    /// <summary>
    /// Tweens placed on one timeline. The sequence drives them: a tween begins (takes its start
    /// values, raises OnStart) when the timeline reaches it, and when the sequence loops it first
    /// plays every tween to its end, then rewinds them to their start in reverse order.
    /// </summary>
    public sealed class Sequence : Tween
    {
        private readonly List<Tween> Tweens = new List<Tween>();

        internal Sequence()
        {
            EaseType = Ease.Linear;
        }

        /// <summary>
        /// Places a tween at a time on the timeline; its own delay moves it further along.
        /// </summary>
        internal void Place(float atPosition, Tween tween)
        {
            TweenManager.Remove(tween);
            tween.Parent = this;
            tween.SequencedPosition = atPosition + tween.Delay;
            tween.Delay = 0f;
            tween.IsSpeedBased = false;
            tween.CreationLocked = true;
            if (tween.Loops < 0)
            {
                tween.Loops = 1;
            }
            Tweens.Add(tween);
            Duration = Math.Max(Duration, tween.SequencedPosition + tween.FullDuration);
        }

        internal override void Startup()
        {
        }

        internal override void Render(float position, bool loopRestarted)
        {
            if (loopRestarted)
            {
                PlayTweensTo(Duration);
                for (int i = Tweens.Count - 1; i >= 0; i--)
                {
                    if (Tweens[i].StartupDone)
                    {
                        Tweens[i].Rewind();
                    }
                }
            }
            PlayTweensTo(Duration > 0f ? Duration * EaseCurves.Evaluate(EaseType, position / Duration) : 0f);
        }

        private void PlayTweensTo(float position)
        {
            foreach (var tween in Tweens)
            {
                if (!Active)
                {
                    return;
                }
                if (position < tween.SequencedPosition)
                {
                    continue;
                }
                if (!tween.StartupDone)
                {
                    tween.Begin();
                }
                tween.GoTo(Math.Min(position - tween.SequencedPosition, tween.FullDuration));
            }
        }

        internal override void Terminate()
        {
            base.Terminate();
            foreach (var tween in Tweens)
            {
                tween.Terminate();
            }
        }
    }
}
