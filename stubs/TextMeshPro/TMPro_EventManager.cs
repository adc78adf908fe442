// Stand-in for TMPro.TMPro_EventManager and TMPro.FastAction (TextMesh Pro package), written for this
// project's stand-in engine: the text-changed event that every text raises when its text changes.
using System;
using System.Collections.Generic;

namespace TMPro
{
    /// <summary>
    /// Events that TextMesh Pro raises for all its objects.
    /// </summary>
    public static class TMPro_EventManager
    {
        public static readonly FastAction<UnityEngine.Object> TEXT_CHANGED_EVENT = new FastAction<UnityEngine.Object>();

        public static void ON_TEXT_CHANGED(UnityEngine.Object obj) => TEXT_CHANGED_EVENT.Call(obj);
    }

    /// <summary>
    /// A list of listeners called in the order they were added; a listener is added once.
    /// </summary>
    public class FastAction<A>
    {
        private readonly List<Action<A>> Listeners = new List<Action<A>>();

        public void Add(Action<A> rhs)
        {
            if (!Listeners.Contains(rhs))
            {
                Listeners.Add(rhs);
            }
        }

        public void Remove(Action<A> rhs) => Listeners.Remove(rhs);

        public void Call(A a)
        {
            foreach (var listener in Listeners.ToArray())
            {
                listener(a);
            }
        }
    }
}
