using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

namespace PC.Host
{
    /// <summary>
    /// Builds the blank scene that stands for the game's scene file: the root objects, and for each
    /// empty serialized field of a component or GameObject type, a child object that holds it (an
    /// inactive template where the field names a prefab), or the root that holds the only one of
    /// that script type (an engine part such as a camera, canvas or transform is the field's own).
    /// Asset fields get the asset of that name or type from data/, else a blank asset shared by
    /// every field of that name; art (materials, textures, sprites...) is blank the same way. What a
    /// scene file holds beyond that (rows of UI elements, plain values, fields left empty) comes
    /// from data/Scene.json: for a component type, its fields' content.
    /// </summary>
    public class SceneBuilder
    {
        private readonly AssetLibrary Assets;
        private readonly List<GameObject> Roots = new List<GameObject>();
        private readonly Dictionary<(Type, string), Object> BlankAssets = new Dictionary<(Type, string), Object>();
        private readonly JObject Scene;

        public SceneBuilder(AssetLibrary assets, string sceneFile)
        {
            Assets = assets;
            Scene = File.Exists(sceneFile) ? JObject.Parse(File.ReadAllText(sceneFile)) : new JObject();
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
            var content = SceneContent(component.GetType());
            foreach (var field in SerializedFields(component.GetType()))
            {
                if (content.TryGetValue(field.Name.StartsWith("<") ? field.Name.Substring(1, field.Name.IndexOf('>') - 1) : field.Name, out var token))
                {
                    field.SetValue(component, ContentValue(component, field, token, ancestors));
                    continue;
                }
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
            if (typeof(Object).IsAssignableFrom(type) && !typeof(Component).IsAssignableFrom(type) && type != typeof(GameObject) && !type.IsAbstract)
            {
                return BlankAsset(type, field.Name);
            }
            bool isPrefab = IsPrefab(field);
            if (type == typeof(GameObject))
            {
                return CreateChild(owner, field.Name, isPrefab);
            }
            if (!typeof(Component).IsAssignableFrom(type) || type.IsAbstract || type.ContainsGenericParameters)
            {
                return null;
            }
            var single = Roots.SelectMany(r => r.GetComponents<Component>()).Where(type.IsInstanceOfType).ToList();
            if (single.Count == 1 && type.Namespace?.StartsWith(nameof(UnityEngine)) != true)
            {
                return single[0];
            }
            if (ancestors.Contains(type))
            {
                return owner.GetComponentsInParent<Component>(true).FirstOrDefault(type.IsInstanceOfType);
            }
            return CreateComponent(CreateChild(owner, field.Name, isPrefab, type == typeof(RectTransform)), type, ancestors);
        }

        private static bool IsPrefab(FieldInfo field) => field.Name.IndexOf("Prefab", StringComparison.OrdinalIgnoreCase) >= 0
                                                        || field.Name.IndexOf("Template", StringComparison.OrdinalIgnoreCase) >= 0;

        private Component CreateComponent(GameObject child, Type type, HashSet<Type> ancestors)
        {
            var component = typeof(Transform).IsAssignableFrom(type) ? child.transform : child.AddComponent(type);
            Fill(component, new HashSet<Type>(ancestors) { type });
            return component;
        }

        /// <summary>
        /// The fields data/Scene.json gives for the type or a base type, by name (a property's name
        /// for its backing field).
        /// </summary>
        private Dictionary<string, JToken> SceneContent(Type type)
        {
            var content = new Dictionary<string, JToken>();
            for (var t = type; t != null; t = t.BaseType)
            {
                foreach (var property in (Scene[t.Name] as JObject)?.Properties() ?? Enumerable.Empty<JProperty>())
                {
                    content.TryAdd(property.Name, property.Value);
                }
            }
            return content;
        }

        /// <summary>
        /// A number for a list of scene objects: that many, under a child named after the field;
        /// a type name for a component: a child holding that (derived) script; null: the field
        /// stays empty; else the plain value.
        /// </summary>
        private object ContentValue(Component owner, FieldInfo field, JToken token, HashSet<Type> ancestors)
        {
            var type = field.FieldType;
            if (token.Type == JTokenType.String && typeof(Component).IsAssignableFrom(type))
            {
                return CreateComponent(CreateChild(owner, field.Name, IsPrefab(field)), GameTypes.Find((string)token), ancestors);
            }
            var elementType = type.IsArray ? type.GetElementType() : type.IsGenericType ? type.GetGenericArguments()[0] : null;
            if (token.Type != JTokenType.Integer || elementType == null || elementType != typeof(GameObject) && !typeof(Component).IsAssignableFrom(elementType))
            {
                return token.ToObject(type);
            }
            var row = CreateChild(owner, field.Name, false);
            var items = Array.CreateInstance(elementType, (int)token);
            for (int i = 0; i < items.Length; i++)
            {
                var child = CreateChild(row.transform, i.ToString(), false);
                items.SetValue(elementType == typeof(GameObject) ? child : CreateComponent(child, elementType, ancestors), i);
            }
            if (type.IsArray)
            {
                return items;
            }
            var list = (IList)Activator.CreateInstance(type);
            foreach (var item in items)
            {
                list.Add(item);
            }
            return list;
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

        private Object BlankAsset(Type type, string name)
        {
            if (!BlankAssets.TryGetValue((type, name), out var asset))
            {
                asset = typeof(ScriptableObject).IsAssignableFrom(type) ? ScriptableObject.CreateInstance(type) : BlankArt(type);
                asset.name = name;
                BlankAssets[(type, name)] = asset;
            }
            return asset;
        }

        /// <summary>
        /// Blank art (a material, texture, sprite...): made by its plainest constructor, not a copy
        /// constructor, with default arguments.
        /// </summary>
        private static Object BlankArt(Type type)
        {
            var constructor = type.GetConstructors(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .Where(c => c.GetParameters().All(p => p.ParameterType != type)).OrderBy(c => c.GetParameters().Length).First();
            return (Object)constructor.Invoke(constructor.GetParameters().Select(p => p.ParameterType.IsValueType ? Activator.CreateInstance(p.ParameterType) : null).ToArray());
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
