using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

namespace PC.Host
{
    /// <summary>
    /// Builds the blank scene that stands for the game's scene file: the root objects, and for each
    /// empty serialized field of a component or GameObject type, a child object that holds it (an
    /// inactive template where the field names a prefab), or the root that holds the only one of
    /// that type. Asset fields get the asset of that name or type from data/, else a blank asset
    /// shared by every field of that name.
    /// </summary>
    public class SceneBuilder
    {
        private readonly AssetLibrary Assets;
        private readonly List<GameObject> Roots = new List<GameObject>();
        private readonly Dictionary<(Type, string), ScriptableObject> BlankAssets = new Dictionary<(Type, string), ScriptableObject>();

        public SceneBuilder(AssetLibrary assets)
        {
            Assets = assets;
        }

        public IReadOnlyList<GameObject> RootObjects => Roots;

        /// <summary>
        /// Adds an inactive root holding the given components; it wakes when <see cref="Activate"/> runs.
        /// </summary>
        public GameObject AddRoot(string name, params Type[] components)
        {
            var root = new GameObject(name);
            root.SetActive(false);
            foreach (var type in components)
            {
                root.AddComponent(type);
            }
            Roots.Add(root);
            return root;
        }

        /// <summary>
        /// Fills the empty serialized fields of every root's components, down the tree it creates.
        /// </summary>
        public void FillFields()
        {
            foreach (var root in Roots.ToList())
            {
                foreach (var component in root.GetComponents<Component>())
                {
                    Fill(component, new HashSet<Type> { component.GetType() });
                }
            }
        }

        public void Activate()
        {
            foreach (var root in Roots)
            {
                root.SetActive(true);
            }
        }

        private void Fill(Component component, HashSet<Type> ancestors)
        {
            foreach (var field in SerializedFields(component.GetType()))
            {
                if (field.GetValue(component) is Object existing && existing)
                {
                    continue;
                }
                var value = CreateValue(component, field, ancestors);
                if (value != null)
                {
                    field.SetValue(component, value);
                }
            }
        }

        private object CreateValue(Component owner, FieldInfo field, HashSet<Type> ancestors)
        {
            var type = field.FieldType;
            if (typeof(ScriptableObject).IsAssignableFrom(type) && !type.IsAbstract)
            {
                return Assets.Find(type, field.Name) ?? BlankAsset(type, field.Name);
            }
            bool isPrefab = field.Name.IndexOf("Prefab", StringComparison.OrdinalIgnoreCase) >= 0
                            || field.Name.IndexOf("Template", StringComparison.OrdinalIgnoreCase) >= 0;
            if (type == typeof(GameObject))
            {
                return CreateChild(owner, field.Name, isPrefab);
            }
            if (!typeof(Component).IsAssignableFrom(type) || type.IsAbstract || type.ContainsGenericParameters)
            {
                return null;
            }
            var single = Roots.SelectMany(r => r.GetComponents<Component>()).Where(type.IsInstanceOfType).ToList();
            if (single.Count == 1)
            {
                return single[0];
            }
            if (ancestors.Contains(type))
            {
                return owner.GetComponentsInParent<Component>(true).FirstOrDefault(type.IsInstanceOfType);
            }
            var child = CreateChild(owner, field.Name, isPrefab, type == typeof(RectTransform));
            var component = typeof(Transform).IsAssignableFrom(type) ? child.transform : child.AddComponent(type);
            Fill(component, new HashSet<Type>(ancestors) { type });
            return component;
        }

        private static GameObject CreateChild(Component owner, string name, bool inactive, bool rect = false)
        {
            var child = rect || owner.transform is RectTransform ? new GameObject(name, typeof(RectTransform)) : new GameObject(name);
            child.transform.SetParent(owner.transform, false);
            if (inactive)
            {
                child.SetActive(false);
            }
            return child;
        }

        private ScriptableObject BlankAsset(Type type, string name)
        {
            if (!BlankAssets.TryGetValue((type, name), out var asset))
            {
                asset = ScriptableObject.CreateInstance(type);
                asset.name = name;
                BlankAssets[(type, name)] = asset;
            }
            return asset;
        }

        /// <summary>
        /// Sets a serialized field as the scene file would hold it.
        /// </summary>
        public static void SetField(Component component, string name, object value) =>
            component.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(component, value);

        /// <summary>
        /// The fields a scene file would hold for the game's own component types, and the
        /// rectangles (content, viewport, fill...) that the engine's UI components point at.
        /// </summary>
        private static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
            {
                bool own = t.Assembly == typeof(PCGameController).Assembly;
                foreach (var field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!field.IsInitOnly && !field.IsDefined(typeof(NonSerializedAttribute)) && !field.IsDefined(typeof(Zenject.InjectAttributeBase))
                        && (field.IsPublic || field.IsDefined(typeof(SerializeField))) && (own || field.FieldType == typeof(RectTransform)))
                    {
                        yield return field;
                    }
                }
            }
        }
    }
}
