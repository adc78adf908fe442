// Stand-in for UnityEngine.Events.UnityEvent, UnityEvent<T0> and UnityAction (Unity engine), written for this
// project's stand-in engine.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    /// <summary>
    /// The listeners added at run time. They live in a field that Instantiate doesn't copy, so a
    /// clone starts with none, as in Unity.
    /// </summary>
    [Serializable]
    public abstract class UnityEventBase
    {
        [NonSerialized]
        private List<Delegate> Listeners = new List<Delegate>();

        public void RemoveAllListeners() => Listeners.Clear();

        protected void AddCall(Delegate call) => Listeners.Add(call);

        /// <summary>
        /// Removes every registration of the call (same method on the same target).
        /// </summary>
        protected void RemoveCall(Delegate call) => Listeners.RemoveAll(listener => listener.Equals(call));

        /// <summary>
        /// The listeners at the moment of the call; ones added or removed by a listener take effect
        /// from the next invocation.
        /// </summary>
        protected Delegate[] Calls() => Listeners.ToArray();
    }

    /// <summary>
    /// An event without arguments.
    /// </summary>
    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => AddCall(call);

        public void RemoveListener(UnityAction call) => RemoveCall(call);

        public void Invoke()
        {
            foreach (UnityAction call in Calls())
            {
                call();
            }
        }
    }

    /// <summary>
    /// An event with one argument.
    /// </summary>
    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => AddCall(call);

        public void RemoveListener(UnityAction<T0> call) => RemoveCall(call);

        public void Invoke(T0 arg0)
        {
            foreach (UnityAction<T0> call in Calls())
            {
                call(arg0);
            }
        }
    }
}
