using UnityEngine;
using Zenject;

namespace VM
{
    /// <summary>
    /// Base of the assets and of the objects of the game state that are created at run time as
    /// scriptable objects and saved with the game.
    /// </summary>
    public class VMSerializableScriptableObject : VMScriptableObject
    {
        /// <summary>
        /// Creates the game's run-time scriptable objects through the container, so that their
        /// [Inject] members are filled in; the arguments go to members of matching types first.
        /// </summary>
        public class VMGenericFactory
        {
            [Inject] private DiContainer Container;

            public T Create<T>(params object[] args) where T : ScriptableObject
            {
                var instance = ScriptableObject.CreateInstance<T>();
                instance.name = typeof(T).Name;
                Container.Inject(instance, args);
                return instance;
            }
        }
    }
}
