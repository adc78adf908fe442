using UnityEngine;
using Zenject;

namespace VM
{
    /// <summary>
    /// Instantiates prefabs and components through the container, so that the copies' [Inject]
    /// members are filled in before their Awake.
    /// </summary>
    public class GenericMonoFactory
    {
        [Inject] private DiContainer Container;

        /// <summary>
        /// A copy of the prefab's object under the parent, handing back its T.
        /// </summary>
        public T Create<T>(T prefab, Transform parent) where T : Component
        {
            return Container.InstantiatePrefabForComponent<T>(prefab, parent);
        }

        public T Create<T>(T prefab, Vector3 position, Quaternion rotation, Transform parent) where T : Component
        {
            return Container.InstantiatePrefabForComponent<T>(prefab, position, rotation, parent);
        }

        /// <summary>
        /// A new object named after T under the parent, with a T on it.
        /// </summary>
        public T Create<T>(Transform parent) where T : Component
        {
            var gameObject = new GameObject(typeof(T).Name);
            gameObject.transform.SetParent(parent, false);
            return Container.InstantiateComponent<T>(gameObject);
        }
    }
}
