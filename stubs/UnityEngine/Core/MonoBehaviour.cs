// Stand-in for UnityEngine.MonoBehaviour and UnityEngine.ScriptableObject (Unity engine).
using System;
using System.Collections;

namespace UnityEngine
{
    /// <summary>
    /// A script on a GameObject: coroutines and delayed calls run by the engine loop.
    /// </summary>
    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{name}' is inactive!");
                return null;
            }
            return EngineLoop.StartCoroutine(this, routine);
        }

        public Coroutine StartCoroutine(string methodName)
        {
            var method = Messages.Find(GetType(), methodName);
            // Unity also lets a coroutine started by name be stopped with StopCoroutine(string),
            // and this stub has no overload for that.
            return method == null ? null : StartCoroutine((IEnumerator)method.Invoke(this, null));
        }

        public void StopCoroutine(Coroutine routine) => EngineLoop.StopCoroutine(routine);

        public void StopCoroutine(IEnumerator routine) => EngineLoop.StopCoroutine(this, routine);

        public void StopAllCoroutines() => EngineLoop.StopCoroutinesOf(this);

        public void Invoke(string methodName, float time) => EngineLoop.Invoke(this, methodName, time, -1f);

        public void InvokeRepeating(string methodName, float time, float repeatRate) => EngineLoop.Invoke(this, methodName, time, repeatRate);

        public void CancelInvoke() => EngineLoop.CancelInvokes(this, null);

        public void CancelInvoke(string methodName) => EngineLoop.CancelInvokes(this, methodName);

        public bool IsInvoking(string methodName) => EngineLoop.IsInvoking(this, methodName);

        public static void print(object message) => Debug.Log(message);
    }

    /// <summary>
    /// A data asset: created in memory, sent Awake and OnEnable at creation.
    /// </summary>
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        public static ScriptableObject CreateInstance(Type type)
        {
            var instance = (ScriptableObject)Activator.CreateInstance(type, true);
            Cloner.InitializeSerializedFields(instance);
            instance.name = string.Empty;
            instance.Register();
            return instance;
        }

        internal void Register()
        {
            SceneRegistry.ScriptableObjects.Add(this);
            SendMessage("Awake");
            SendMessage("OnEnable");
        }

        internal void SendMessage(string message)
        {
            var method = Messages.Find(GetType(), message);
            try
            {
                method?.Invoke(this, null);
            }
            catch (System.Reflection.TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }

        internal override void DestroyNow()
        {
            SendMessage("OnDisable");
            SendMessage("OnDestroy");
            SceneRegistry.ScriptableObjects.Remove(this);
            base.DestroyNow();
        }
    }
}
