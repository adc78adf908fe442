using UnityEngine;

namespace VM
{
    /// <summary>
    /// Creates the game's run-time scriptable objects for code that has no factory injected; the
    /// container makes the one instance, which then is <see cref="Instance"/>.
    /// </summary>
    public class VMScriptableObjectsPoolingManager
    {
        public static VMScriptableObjectsPoolingManager Instance { get; private set; }

        private readonly VMSerializableScriptableObject.VMGenericFactory Factory;

        public VMScriptableObjectsPoolingManager(VMSerializableScriptableObject.VMGenericFactory factory)
        {
            Factory = factory;
            Instance = this;
        }

        /// <summary>
        /// A new T with its [Inject] members filled in, the arguments first.
        /// </summary>
        public T Create<T>(params object[] args) where T : ScriptableObject
        {
            return Factory.Create<T>(args);
        }
    }
}
