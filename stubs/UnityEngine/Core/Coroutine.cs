// Stand-in for Unity's coroutines and yield instructions (Unity engine).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Something a coroutine can wait on.
    /// </summary>
    public class YieldInstruction
    {
    }

    /// <summary>
    /// A running coroutine: a stack of nested routines and what the top one waits on.
    /// </summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour Owner;
        internal readonly IEnumerator Routine;
        internal readonly Stack<IEnumerator> Stack = new Stack<IEnumerator>();
        internal object Waiting;
        internal int WaitingFrame;
        internal float WaitingUntil;
        internal bool Finished;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Owner = owner;
            Routine = routine;
            Stack.Push(routine);
        }

        /// <summary>
        /// Runs the routine up to its next yield if what it waits on is over; false once it ended.
        /// </summary>
        internal bool Step()
        {
            if (Finished)
            {
                return false;
            }
            if (!IsWaitOver())
            {
                return true;
            }
            Waiting = null;
            while (Stack.Count > 0)
            {
                var top = Stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (System.Exception e)
                {
                    Debug.LogException(e);
                    Finished = true;
                    return false;
                }
                if (!moved)
                {
                    Stack.Pop();
                    continue;
                }
                var current = top.Current;
                if (current is CustomYieldInstruction || !(current is IEnumerator))
                {
                    Waiting = current ?? this;
                    WaitingFrame = Time.frameCount;
                    if (current is WaitForSeconds seconds)
                    {
                        WaitingUntil = Time.time + seconds.Seconds;
                    }
                    else if (current is WaitForSecondsRealtime realtime)
                    {
                        WaitingUntil = Time.realtimeSinceStartup + realtime.waitTime;
                    }
                    return true;
                }
                Stack.Push((IEnumerator)current);
            }
            Finished = true;
            return false;
        }

        private bool IsWaitOver()
        {
            switch (Waiting)
            {
                case null:
                    return true;
                case WaitForSeconds _:
                    return Time.time >= WaitingUntil;
                case WaitForSecondsRealtime _:
                    return Time.realtimeSinceStartup >= WaitingUntil;
                case CustomYieldInstruction custom:
                    return !custom.keepWaiting;
                case Coroutine other when other != this:
                    return other.Finished;
                default:
                    // WaitForEndOfFrame and WaitForFixedUpdate also land here and resume on a
                    // later frame, while Unity resumes the first at the end of the same frame and
                    // the second after the next FixedUpdate.
                    return Time.frameCount > WaitingFrame;
            }
        }
    }

    /// <summary>
    /// Waits the given scaled time.
    /// </summary>
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float Seconds;

        public WaitForSeconds(float seconds)
        {
            Seconds = seconds;
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public sealed class WaitForFixedUpdate : YieldInstruction
    {
    }

    /// <summary>
    /// A wait that asks its own condition every frame.
    /// </summary>
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current => null;

        public bool MoveNext() => keepWaiting;

        public void Reset()
        {
        }
    }

    /// <summary>
    /// Waits the given unscaled time.
    /// </summary>
    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        public float waitTime { get; set; }

        private float WaitUntilTime = -1f;

        public WaitForSecondsRealtime(float time)
        {
            waitTime = time;
        }

        public override bool keepWaiting
        {
            get
            {
                if (WaitUntilTime < 0)
                {
                    WaitUntilTime = Time.realtimeSinceStartup + waitTime;
                }
                if (Time.realtimeSinceStartup < WaitUntilTime)
                {
                    return true;
                }
                WaitUntilTime = -1f;
                return false;
            }
        }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        private readonly System.Func<bool> Predicate;

        public WaitUntil(System.Func<bool> predicate)
        {
            Predicate = predicate;
        }

        public override bool keepWaiting => !Predicate();
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        private readonly System.Func<bool> Predicate;

        public WaitWhile(System.Func<bool> predicate)
        {
            Predicate = predicate;
        }

        public override bool keepWaiting => Predicate();
    }
}
