// Stand-in for UnityEngine.Events.UnityEvent, UnityEvent<T0> and UnityAction (Unity engine), written for this
// project's stand-in engine.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    /// <summary>
    /// A call that a scene or prefab file holds: a method of a target object, named, with fixed
    /// arguments or, when they are null, the event's own.
    /// </summary>
    [Serializable]
    public class PersistentCall
    {
        public Object Target;
        public string Method;
        public object[] Arguments;

        internal void Invoke(object[] eventArguments)
        {
            if (!Target)
            {
                return;
            }
            var arguments = Arguments?.Select(argument => argument is MemberArgument member ? member.Read() : argument).ToArray() ?? eventArguments;
            var method = Target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public)
                .FirstOrDefault(m => m.Name == Method && m.GetParameters().Length == arguments.Length
                                     && m.GetParameters().Zip(arguments).All(p => p.Second == null || p.First.ParameterType.IsInstanceOfType(p.Second)))
                ?? Target.GetType().GetMethod(Method, BindingFlags.Instance | BindingFlags.Public, null, Type.EmptyTypes, null);
            try
            {
                method.Invoke(Target, method.GetParameters().Length == 0 ? null : arguments);
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
        }
    }

    /// <summary>
    /// A fixed argument that the scene reads from a member (a property or a method without
    /// parameters) of one of its objects each time the call runs, such as the law of the node whose
    /// button is clicked. Copies of the object's tree read their own copy of it.
    /// </summary>
    [Serializable]
    public class MemberArgument
    {
        public Object Source;
        public string Member;

        internal object Read()
        {
            var type = Source.GetType();
            var property = type.GetProperty(Member, BindingFlags.Instance | BindingFlags.Public);
            return property != null ? property.GetValue(Source) : type.GetMethod(Member, Type.EmptyTypes).Invoke(Source, null);
        }
    }

    /// <summary>
    /// The calls a scene file holds, which Instantiate copies and RemoveAllListeners keeps, then
    /// the listeners added at run time. Those live in a field that Instantiate doesn't copy, so a
    /// clone starts with none, as in Unity.
    /// </summary>
    [Serializable]
    public abstract class UnityEventBase
    {
        [SerializeField]
        private List<PersistentCall> PersistentCalls = new List<PersistentCall>();

        [NonSerialized]
        private List<Delegate> Listeners = new List<Delegate>();

        public void RemoveAllListeners() => Listeners.Clear();

        /// <summary>
        /// Stand-in only: adds a call as the editor writes it into a scene file, with fixed
        /// arguments or, when they are null, the event's own.
        /// </summary>
        public void AddPersistentCall(Object target, string method, object[] arguments) =>
            PersistentCalls.Add(new PersistentCall { Target = target, Method = method, Arguments = arguments });

        protected void InvokePersistentCalls(params object[] eventArguments)
        {
            foreach (var call in PersistentCalls.ToArray())
            {
                call.Invoke(eventArguments);
            }
        }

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
            InvokePersistentCalls();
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
            InvokePersistentCalls(arg0);
            foreach (UnityAction<T0> call in Calls())
            {
                call(arg0);
            }
        }
    }
}
