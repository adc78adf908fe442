// Stand-in for DOTween (Demigiant): what tweens and sequences share. Written for this project's
// stand-in engine.
using System;
using DG.Tweening.Core;
using UnityEngine;

namespace DG.Tweening
{
    /// <summary>
    /// A tween or a sequence: its timing (delay, duration, loops, ease, scaled or unscaled time), its
    /// callbacks, and its life. It starts playing when created, takes its start values once its delay
    /// is over, and is killed when it completes unless it sits in a sequence.
    /// </summary>
    public abstract class Tween
    {
        /// <summary>
        /// Lets the last frame of a tween land on its end despite float rounding of the frame times.
        /// </summary>
        private const float Epsilon = 1e-5f;

        internal float Delay;
        internal float Duration;

        /// <summary>
        /// How many times the tween plays; -1 without end.
        /// </summary>
        internal int Loops = 1;

        internal Ease EaseType;
        internal bool IsIndependentUpdate;
        internal bool IsSpeedBased;
        internal object Target;

        internal TweenCallback OnStartCallback;
        internal TweenCallback OnStepCompleteCallback;
        internal TweenCallback OnCompleteCallback;

        internal bool Active = true;
        internal bool Playing = true;
        internal bool Completed;

        /// <summary>
        /// Set on the first update: from then on the delay, loops and sequence contents are fixed.
        /// </summary>
        internal bool CreationLocked;

        internal bool StartupDone;

        /// <summary>
        /// The sequence that drives this tween, and where on its timeline the tween begins.
        /// </summary>
        internal Sequence Parent;
        internal float SequencedPosition;

        private float DelayElapsed;
        private float Elapsed;
        private int CompletedLoops;

        /// <summary>
        /// The whole length of the tween after its delay, all loops together; infinite when it loops forever.
        /// </summary>
        internal float FullDuration => Loops < 0 ? float.PositiveInfinity : Duration * Loops;

        /// <summary>
        /// Takes the start values and anything else fixed when the tween begins.
        /// </summary>
        internal abstract void Startup();

        /// <summary>
        /// Shows the tween at a position within its current loop (0 to its duration).
        /// </summary>
        internal abstract void Render(float position, bool loopRestarted);

        /// <summary>
        /// Advances a tween that plays on its own by one frame's time.
        /// </summary>
        internal void Update(float deltaTime)
        {
            if (!Active || !Playing)
            {
                return;
            }
            CreationLocked = true;
            if (DelayElapsed < Delay)
            {
                DelayElapsed += deltaTime;
                if (DelayElapsed < Delay)
                {
                    return;
                }
                deltaTime = DelayElapsed - Delay;
            }
            if (!StartupDone)
            {
                Begin();
                if (!Active)
                {
                    return;
                }
            }
            GoTo(Elapsed + deltaTime);
        }

        internal void Begin()
        {
            StartupDone = true;
            Startup();
            Invoke(OnStartCallback);
        }

        /// <summary>
        /// Moves the tween to a time since its start, raising the step and complete callbacks it passes.
        /// </summary>
        internal void GoTo(float elapsed)
        {
            int loopsBefore = CompletedLoops;
            bool endless = Loops < 0;
            float position;
            if (!endless && elapsed + Epsilon >= FullDuration)
            {
                elapsed = FullDuration;
                CompletedLoops = Loops;
                position = Duration;
            }
            else if (Duration <= 0f)
            {
                CompletedLoops++;
                position = Duration;
            }
            else
            {
                CompletedLoops = (int)((elapsed + Epsilon) / Duration);
                position = Math.Max(0f, elapsed - CompletedLoops * Duration);
            }
            Elapsed = elapsed;
            int newLoops = CompletedLoops - loopsBefore;
            Render(position, newLoops > 0 && (endless || CompletedLoops < Loops));
            for (int i = 0; i < newLoops && Active; i++)
            {
                Invoke(OnStepCompleteCallback);
            }
            if (Active && !endless && CompletedLoops >= Loops && !Completed)
            {
                Completed = true;
                Playing = false;
                Invoke(OnCompleteCallback);
                if (Parent == null)
                {
                    Terminate();
                }
            }
        }

        /// <summary>
        /// Takes a tween of a sequence back to its start, as the sequence does when it loops.
        /// </summary>
        internal void Rewind()
        {
            Elapsed = 0f;
            CompletedLoops = 0;
            Completed = false;
            Render(0f, false);
        }

        internal virtual void Terminate()
        {
            Active = false;
            Playing = false;
        }

        /// <summary>
        /// Runs a callback; an exception in it is logged and the tween goes on.
        /// </summary>
        private static void Invoke(TweenCallback callback)
        {
            if (callback == null)
            {
                return;
            }
            try
            {
                callback();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }
}
