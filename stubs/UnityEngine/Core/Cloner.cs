// Part of the stand-in Unity engine: Object.Instantiate, which copies an object tree the way Unity's
// serializer does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Clones a GameObject tree (or the tree of a component, or a scriptable object): a fresh
    /// instance of each component, its serialized fields copied, and references into the tree
    /// pointed at the clones.
    /// </summary>
    internal static class Cloner
    {
        private static readonly Dictionary<Type, FieldInfo[]> FieldCache = new Dictionary<Type, FieldInfo[]>();

        internal static Object Clone(Object original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
        {
            if (!original)
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            if (original is Material material)
            {
                return new Material(material) { name = material.name + "(Clone)" };
            }
            if (original is ScriptableObject asset)
            {
                var copy = (ScriptableObject)Activator.CreateInstance(asset.GetType(), true);
                CopyFields(asset, copy, new Dictionary<Object, Object>());
                copy.name = asset.name + "(Clone)";
                copy.Register();
                return copy;
            }
            var sourceObject = original is Component component ? component.gameObject : (GameObject)original;
            var map = new Dictionary<Object, Object>();
            var root = CloneTree(sourceObject, map);
            root.name = sourceObject.name + "(Clone)";
            foreach (var pair in map.ToList())
            {
                if (pair.Key is Transform source)
                {
                    ((Transform)pair.Value).CopyFrom(source);
                }
                else if (pair.Key is Component)
                {
                    CopyFields(pair.Key, pair.Value, map);
                }
            }
            if (parent != null)
            {
                root.transform.SetParentInternal(parent);
                if (worldPositionStays && position == null)
                {
                    var sourceTransform = sourceObject.transform;
                    root.transform.position = sourceTransform.position;
                    root.transform.rotation = sourceTransform.rotation;
                }
            }
            if (position != null)
            {
                root.transform.position = position.Value;
                root.transform.rotation = rotation.Value;
            }
            root.SetActive(sourceObject.activeSelf);
            return map[original];
        }

        private static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
        {
            var clone = new GameObject(source.name, source.transform is RectTransform ? new[] { typeof(RectTransform) } : Type.EmptyTypes);
            clone.SetActive(false);
            clone.tag = source.tag;
            clone.layer = source.layer;
            map[source] = clone;
            map[source.transform] = clone.transform;
            foreach (var component in source.Components.Where(c => !(c is Transform) && !c.IsDestroyed))
            {
                var copy = (Component)Activator.CreateInstance(component.GetType(), true);
                clone.AttachComponent(copy);
                map[component] = copy;
            }
            foreach (var child in source.transform.Children)
            {
                var childClone = CloneTree(child.gameObject, map);
                childClone.transform.SetParentInternal(clone.transform);
                childClone.SetActiveSilently(child.gameObject.activeSelf);
            }
            return clone;
        }

        private static FieldInfo[] SerializedFields(Type type)
        {
            if (FieldCache.TryGetValue(type, out var fields))
            {
                return fields;
            }
            var list = new List<FieldInfo>();
            for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component)
                                  && t != typeof(ScriptableObject) && t != typeof(Object) && t != typeof(object); t = t.BaseType)
            {
                bool engineType = t.Namespace != null && (t.Namespace.StartsWith("UnityEngine") || t.Namespace.StartsWith("TMPro"));
                foreach (var field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (field.IsInitOnly || field.IsDefined(typeof(NonSerializedAttribute)) || typeof(Delegate).IsAssignableFrom(field.FieldType))
                    {
                        continue;
                    }
                    // Every public field is taken whatever its type, while Unity serializes a
                    // public field only when its type is one it can serialize.
                    if (engineType || field.IsPublic || field.IsDefined(typeof(SerializeField)) || field.GetCustomAttributes().Any(a => a.GetType().Name == "OdinSerializeAttribute"))
                    {
                        list.Add(field);
                    }
                }
            }
            return FieldCache[type] = list.ToArray();
        }

        /// <summary>
        /// Gives the empty serialized fields of a new script the values Unity's serializer gives
        /// them: empty strings, lists and arrays, and an instance of each serializable class.
        /// </summary>
        internal static void InitializeSerializedFields(object target, int depth = 0)
        {
            if (depth > 7 || target.GetType().Namespace is string ns && (ns.StartsWith("UnityEngine") || ns.StartsWith("TMPro")))
            {
                return;
            }
            foreach (var field in SerializedFields(target.GetType()))
            {
                if (field.GetValue(target) != null)
                {
                    continue;
                }
                var type = field.FieldType;
                if (type == typeof(string))
                {
                    field.SetValue(target, string.Empty);
                }
                else if (type.IsArray)
                {
                    field.SetValue(target, Array.CreateInstance(type.GetElementType(), 0));
                }
                else if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
                {
                    field.SetValue(target, Activator.CreateInstance(type));
                }
                else if (type.IsClass && type.IsSerializable && !type.IsAbstract && !typeof(Object).IsAssignableFrom(type)
                         && !type.IsGenericTypeDefinition && type.GetConstructor(Type.EmptyTypes) != null && !typeof(IEnumerable).IsAssignableFrom(type))
                {
                    var value = Activator.CreateInstance(type);
                    InitializeSerializedFields(value, depth + 1);
                    field.SetValue(target, value);
                }
            }
        }

        private static void CopyFields(object source, object target, Dictionary<Object, Object> map)
        {
            foreach (var field in SerializedFields(source.GetType()))
            {
                field.SetValue(target, Convert(field.GetValue(source), map));
            }
        }

        /// <summary>
        /// The value a clone holds for an original's value: object references into the tree go to
        /// the clones, lists and serializable classes are copied.
        /// </summary>
        private static object Convert(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                // A null value stays null in the clone here, while for a field of a plain
                // serializable class Unity's serializer gives the clone a new instance instead.
                case null:
                    return null;
                case Object engineObject:
                    return map.TryGetValue(engineObject, out var clone) ? clone : engineObject;
                case string _:
                    return value;
                case Array array:
                    var arrayCopy = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                    for (int i = 0; i < array.Length; i++)
                    {
                        arrayCopy.SetValue(Convert(array.GetValue(i), map), i);
                    }
                    return arrayCopy;
                case IList list when value.GetType().IsGenericType:
                    var listCopy = (IList)Activator.CreateInstance(value.GetType());
                    foreach (var item in list)
                    {
                        listCopy.Add(Convert(item, map));
                    }
                    return listCopy;
                // Dictionaries are copied entry by entry here, with keys and values converted,
                // while Unity's serializer skips dictionary fields, so a Unity clone does not
                // receive these entries.
                case IDictionary dictionary when value.GetType().IsGenericType:
                    var dictionaryCopy = (IDictionary)Activator.CreateInstance(value.GetType());
                    foreach (DictionaryEntry entry in dictionary)
                    {
                        dictionaryCopy[Convert(entry.Key, map)] = Convert(entry.Value, map);
                    }
                    return dictionaryCopy;
            }
            var type = value.GetType();
            // Here a reference to a class that is not marked serializable is shared by the
            // original and the clone, while Unity does not serialize such a field and so never
            // hands the original's object to the clone.
            if (type.IsValueType || !type.IsSerializable || type.IsGenericType && value is IEnumerable)
            {
                return value;
            }
            var copy = Activator.CreateInstance(type, true);
            CopyFields(value, copy, map);
            return copy;
        }
    }
}
