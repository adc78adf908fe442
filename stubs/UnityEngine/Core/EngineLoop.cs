// Part of the stand-in Unity engine: the one entry point through which the host runs a frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Runs frames as Unity's player loop does: Start for new scripts, the mouse messages, Update,
    /// tweens, coroutines and delayed calls, animators, LateUpdate, then the objects destroyed during the frame.
    /// </summary>
    public static class EngineLoop
    {
        private sealed class Invocation
        {
            internal MonoBehaviour Target;
            internal string Method;
            internal float At;
            internal float Repeat;
        }

        private static readonly List<Coroutine> Coroutines = new List<Coroutine>();
        private static readonly List<Invocation> Invocations = new List<Invocation>();
        private static readonly List<(Object Target, float At)> DestroyQueue = new List<(Object, float)>();

        /// <summary>
        /// Tween engines step here once a frame with the scaled and the unscaled time of the frame.
        /// </summary>
        internal static event Action<float, float> TweenStep;

        /// <summary>
        /// Runs one frame of the given unscaled length.
        /// </summary>
        public static void RunFrame(float unscaledDeltaTime = 1f / 60f)
        {
            Time.Advance(unscaledDeltaTime);
            foreach (var behaviour in LiveBehaviours())
            {
                if (!behaviour.Started && behaviour.isActiveAndEnabled)
                {
                    behaviour.Started = true;
                    Messages.Send(behaviour, "Start");
                }
            }
            // Unlike Unity's player loop, this frame runs no FixedUpdate or physics step: after
            // Start, only the mouse messages come before Update.
            MouseMessages.Send();
            foreach (var behaviour in LiveBehaviours())
            {
                if (behaviour.Started && behaviour.isActiveAndEnabled)
                {
                    Messages.Send(behaviour, "Update");
                }
            }
            TweenStep?.Invoke(Time.deltaTime, Time.unscaledDeltaTime);
            foreach (var coroutine in Coroutines.ToList())
            {
                if (!coroutine.Owner || !coroutine.Owner.gameObject.activeInHierarchy || !coroutine.Step())
                {
                    coroutine.Finished = true;
                    Coroutines.Remove(coroutine);
                }
            }
            RunInvocations();
            Animator.UpdateAll();
            foreach (var behaviour in LiveBehaviours())
            {
                if (behaviour.Started && behaviour.isActiveAndEnabled)
                {
                    Messages.Send(behaviour, "LateUpdate");
                }
            }
            FlushDestroyQueue();
            Time.EndFrame();
        }

        /// <summary>
        /// Ends the play session: OnApplicationQuit to every script, as Unity does on quit.
        /// </summary>
        public static void Quit()
        {
            foreach (var behaviour in LiveBehaviours())
            {
                Messages.Send(behaviour, "OnApplicationQuit");
            }
        }

        /// <summary>
        /// Empties the scene and sets the clock back, so that a new scene starts as in a fresh player.
        /// </summary>
        public static void ResetScene()
        {
            foreach (var root in SceneRegistry.Roots.ToList())
            {
                root.DestroyNow();
            }
            foreach (var asset in SceneRegistry.ScriptableObjects.ToList())
            {
                asset.DestroyNow();
            }
            SceneRegistry.Behaviours.Clear();
            Coroutines.Clear();
            Invocations.Clear();
            DestroyQueue.Clear();
            MouseMessages.Reset();
            Time.Reset();
        }

        private static List<MonoBehaviour> LiveBehaviours()
        {
            SceneRegistry.Behaviours.RemoveAll(b => b.IsDestroyed);
            return SceneRegistry.Behaviours.ToList();
        }

        #region Coroutines

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var coroutine = new Coroutine(owner, routine);
            if (coroutine.Step())
            {
                Coroutines.Add(coroutine);
            }
            return coroutine;
        }

        internal static void StopCoroutine(Coroutine coroutine)
        {
            if (coroutine != null)
            {
                coroutine.Finished = true;
                Coroutines.Remove(coroutine);
            }
        }

        internal static void StopCoroutine(MonoBehaviour owner, IEnumerator routine) =>
            StopCoroutine(Coroutines.FirstOrDefault(c => c.Owner == owner && c.Routine == routine));

        internal static void StopCoroutinesOf(MonoBehaviour owner)
        {
            foreach (var coroutine in Coroutines.Where(c => ReferenceEquals(c.Owner, owner)).ToList())
            {
                StopCoroutine(coroutine);
            }
        }

        #endregion

        #region Invoke

        internal static void Invoke(MonoBehaviour target, string method, float delay, float repeat) =>
            Invocations.Add(new Invocation { Target = target, Method = method, At = Time.time + delay, Repeat = repeat });

        internal static void CancelInvokes(MonoBehaviour target, string method) =>
            Invocations.RemoveAll(i => ReferenceEquals(i.Target, target) && (method == null || i.Method == method));

        internal static bool IsInvoking(MonoBehaviour target, string method) =>
            Invocations.Any(i => ReferenceEquals(i.Target, target) && i.Method == method);

        private static void RunInvocations()
        {
            foreach (var invocation in Invocations.ToList())
            {
                if (Time.time < invocation.At)
                {
                    continue;
                }
                if (invocation.Repeat > 0)
                {
                    invocation.At += invocation.Repeat;
                }
                else
                {
                    Invocations.Remove(invocation);
                }
                if (invocation.Target && invocation.Target.isActiveAndEnabled)
                {
                    Messages.Send(invocation.Target, invocation.Method);
                }
            }
        }

        #endregion

        #region Destroy

        internal static void QueueDestroy(Object target, float delay) => DestroyQueue.Add((target, Time.time + delay));

        private static void FlushDestroyQueue()
        {
            foreach (var entry in DestroyQueue.ToList())
            {
                if (Time.time >= entry.At)
                {
                    DestroyQueue.Remove(entry);
                    if (entry.Target)
                    {
                        entry.Target.DestroyNow();
                    }
                }
            }
        }

        #endregion
    }
}
