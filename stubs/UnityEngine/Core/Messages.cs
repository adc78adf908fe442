// Part of the stand-in Unity engine: sends the life-cycle messages (Awake, OnEnable, Start, Update,
// OnDisable, OnDestroy...) that Unity finds on a script by name.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Finds the message methods of a component's type, public or not, and calls them in Unity's order.
    /// </summary>
    internal static class Messages
    {
        private static readonly Dictionary<(Type, string), MethodInfo> Cache = new Dictionary<(Type, string), MethodInfo>();

        internal static MethodInfo Find(Type type, string name)
        {
            if (Cache.TryGetValue((type, name), out var method))
            {
                return method;
            }
            // Only methods with no parameters are matched, so a message declared with an argument,
            // such as OnApplicationPause(bool), is never found; Unity sends such messages with
            // their argument.
            for (var t = type; t != null && t != typeof(Object); t = t.BaseType)
            {
                method = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly,
                    null, Type.EmptyTypes, null);
                if (method != null)
                {
                    break;
                }
            }
            return Cache[(type, name)] = method;
        }

        /// <summary>
        /// Calls the message if the component has it; an exception is logged and the frame goes on, as in Unity.
        /// </summary>
        internal static void Send(Component component, string name)
        {
            var method = Find(component.GetType(), name);
            if (method == null)
            {
                return;
            }
            try
            {
                var result = method.Invoke(component, null);
                if (result is IEnumerator routine && component is MonoBehaviour behaviour)
                {
                    behaviour.StartCoroutine(routine);
                }
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }

        internal static IEnumerable<Type> RequiredComponents(Type type) =>
            type.GetCustomAttributes<RequireComponent>(true).SelectMany(r => new[] { r.m_Type0, r.m_Type1, r.m_Type2 }).Where(t => t != null);

        internal static void Activate(Component component)
        {
            if (component.IsDestroyed)
            {
                return;
            }
            if (!component.Awoken)
            {
                component.Awoken = true;
                Send(component, "Awake");
            }
            if (!component.EnableSent && !component.IsDestroyed && (!(component is Behaviour behaviour) || behaviour.enabled))
            {
                component.EnableSent = true;
                Send(component, "OnEnable");
            }
        }

        internal static void Disable(Component component)
        {
            if (component.EnableSent)
            {
                component.EnableSent = false;
                Send(component, "OnDisable");
            }
        }

        internal static void Deactivate(Component component)
        {
            Disable(component);
            if (component is MonoBehaviour behaviour)
            {
                EngineLoop.StopCoroutinesOf(behaviour);
            }
        }

        internal static void Destroyed(Component component)
        {
            if (component.Awoken)
            {
                Send(component, "OnDestroy");
            }
            if (component is MonoBehaviour behaviour)
            {
                EngineLoop.StopCoroutinesOf(behaviour);
                EngineLoop.CancelInvokes(behaviour, null);
            }
        }

        internal static void ActivateTree(GameObject root)
        {
            foreach (var gameObject in root.SelfAndDescendants(false).ToList())
            {
                foreach (var component in gameObject.Components.ToList())
                {
                    if (gameObject.activeInHierarchy)
                    {
                        Activate(component);
                    }
                }
            }
        }

        internal static void DeactivateTree(GameObject root)
        {
            foreach (var gameObject in root.SelfAndDescendants(false).ToList())
            {
                foreach (var component in gameObject.Components.ToList())
                {
                    Deactivate(component);
                }
            }
        }
    }
}
