// Stand-in for UnityEngine.GameObject (Unity engine): components, activation, tags and layers.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// An object of the scene: a transform, its components, and whether it is active.
    /// </summary>
    public sealed class GameObject : Object
    {
        internal readonly List<Component> Components = new List<Component>();
        private bool ActiveSelf = true;
        private Transform OwnTransform;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, Array.Empty<Type>())
        {
        }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            OwnTransform = components.Any(t => typeof(RectTransform).IsAssignableFrom(t)) ? new RectTransform() : new Transform();
            AttachComponent(OwnTransform);
            SceneRegistry.Roots.Add(this);
            foreach (var type in components.Where(t => !typeof(Transform).IsAssignableFrom(t)))
            {
                AddComponent(type);
            }
        }

        public Transform transform => OwnTransform;

        public GameObject gameObject => this;

        /// <summary>
        /// Any string is accepted here, unlike Unity, which throws when the tag is not defined in
        /// the tag list.
        /// </summary>
        public string tag { get; set; } = "Untagged";

        /// <summary>
        /// Any value is kept here, unlike Unity, which allows only layers 0 to 31.
        /// </summary>
        public int layer { get; set; }

        public bool isStatic { get; set; }

        public SceneManagement.Scene scene => SceneManagement.Scene.Open;

        public bool activeSelf => ActiveSelf;

        public bool activeInHierarchy => !IsDestroyed && ActiveSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public bool CompareTag(string other) => tag == other;

        #region Components

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        /// <summary>
        /// Nothing stops a destroyed GameObject from taking a new component here, while Unity
        /// throws a MissingReferenceException when a destroyed object is used.
        /// </summary>
        public Component AddComponent(Type componentType)
        {
            foreach (var required in Messages.RequiredComponents(componentType))
            {
                if (GetComponent(required) == null)
                {
                    AddComponent(required);
                }
            }
            if (typeof(RectTransform).IsAssignableFrom(componentType))
            {
                if (!(OwnTransform is RectTransform))
                {
                    SwapToRectTransform();
                }
                return OwnTransform;
            }
            var component = (Component)Activator.CreateInstance(componentType, true);
            Cloner.InitializeSerializedFields(component);
            AttachComponent(component);
            if (activeInHierarchy)
            {
                Messages.Activate(component);
            }
            return component;
        }

        internal void AttachComponent(Component component)
        {
            component.Owner = this;
            Components.Add(component);
            if (component is MonoBehaviour behaviour)
            {
                SceneRegistry.Behaviours.Add(behaviour);
            }
        }

        private void SwapToRectTransform()
        {
            var old = OwnTransform;
            var rect = new RectTransform();
            Components[Components.IndexOf(old)] = rect;
            rect.Owner = this;
            rect.TakeOver(old);
            OwnTransform = rect;
            old.IsDestroyed = true;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

        public Component GetComponent(Type type) => Components.FirstOrDefault(c => !c.IsDestroyed && type.IsInstanceOfType(c));

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        public T[] GetComponents<T>() => Components.Where(c => !c.IsDestroyed).OfType<T>().ToArray();

        public void GetComponents<T>(List<T> results)
        {
            results.Clear();
            results.AddRange(GetComponents<T>());
        }

        public Component[] GetComponents(Type type) => Components.Where(c => !c.IsDestroyed && type.IsInstanceOfType(c)).ToArray();

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);

        public T GetComponentInChildren<T>(bool includeInactive) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        public Component GetComponentInChildren(Type type, bool includeInactive = false) =>
            SelfAndDescendants(includeInactive).SelectMany(g => g.GetComponents(type)).FirstOrDefault();

        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);

        public T[] GetComponentsInChildren<T>(bool includeInactive) =>
            SelfAndDescendants(includeInactive).SelectMany(g => g.GetComponents<T>()).ToArray();

        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
        {
            results.Clear();
            results.AddRange(GetComponentsInChildren<T>(includeInactive));
        }

        public T GetComponentInParent<T>() => GetComponentInParent<T>(false);

        public T GetComponentInParent<T>(bool includeInactive)
        {
            for (var t = transform; t != null; t = t.parent)
            {
                if (!includeInactive && !t.gameObject.activeInHierarchy)
                {
                    continue;
                }
                var component = t.gameObject.GetComponent<T>();
                if (component != null)
                {
                    return component;
                }
            }
            return default;
        }

        public T[] GetComponentsInParent<T>(bool includeInactive = false)
        {
            var results = new List<T>();
            for (var t = transform; t != null; t = t.parent)
            {
                if (includeInactive || t.gameObject.activeInHierarchy)
                {
                    results.AddRange(t.gameObject.GetComponents<T>());
                }
            }
            return results.ToArray();
        }

        internal IEnumerable<GameObject> SelfAndDescendants(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy)
            {
                yield break;
            }
            yield return this;
            foreach (var child in transform.Children.ToList())
            {
                foreach (var descendant in child.gameObject.SelfAndDescendants(includeInactive))
                {
                    yield return descendant;
                }
            }
        }

        #endregion

        #region Activation

        public void SetActive(bool value)
        {
            if (ActiveSelf == value || IsDestroyed)
            {
                return;
            }
            bool wasActive = activeInHierarchy;
            if (!value && wasActive)
            {
                Messages.DeactivateTree(this);
            }
            ActiveSelf = value;
            if (value && activeInHierarchy)
            {
                Messages.ActivateTree(this);
            }
        }

        /// <summary>
        /// Sets the own flag without messages, while a clone is being built under an inactive root.
        /// </summary>
        internal void SetActiveSilently(bool value) => ActiveSelf = value;

        #endregion

        #region Find

        public static GameObject Find(string name)
        {
            if (name.Contains('/'))
            {
                var parts = name.TrimStart('/').Split('/', 2);
                var root = SceneRegistry.Roots.FirstOrDefault(g => g.activeInHierarchy && g.name == parts[0]);
                return parts.Length == 1 ? root : root?.transform.Find(parts[1])?.gameObject;
            }
            return SceneRegistry.AllGameObjects().FirstOrDefault(g => g.activeInHierarchy && g.name == name);
        }

        /// <summary>
        /// A tag that is not defined gives null in this stub, unlike Unity, which throws.
        /// </summary>
        public static GameObject FindWithTag(string tag) => SceneRegistry.AllGameObjects().FirstOrDefault(g => g.activeInHierarchy && g.tag == tag);

        public static GameObject FindGameObjectWithTag(string tag) => FindWithTag(tag);

        public static GameObject[] FindGameObjectsWithTag(string tag) =>
            SceneRegistry.AllGameObjects().Where(g => g.activeInHierarchy && g.tag == tag).ToArray();

        #endregion

        /// <summary>
        /// Its components go first (its transform last of them), so a child they take out of the
        /// tree while going (a pooled part put back) is kept; the children still under it go with it.
        /// </summary>
        internal override void DestroyNow()
        {
            if (IsDestroyed)
            {
                return;
            }
            if (activeInHierarchy)
            {
                Messages.DeactivateTree(this);
            }
            foreach (var component in Components.OrderBy(c => c is Transform).ToList())
            {
                component.DestroyComponent();
            }
            foreach (var child in transform.Children.ToList())
            {
                child.gameObject.DestroyNow();
            }
            transform.SetParentInternal(null);
            SceneRegistry.Roots.Remove(this);
            base.DestroyNow();
        }
    }
}
