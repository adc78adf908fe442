using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace PC.Host
{
    /// <summary>
    /// Builds the blank scene that stands for the game's scene file: the root objects, and for each
    /// empty serialized field of a component or GameObject type, a child object that holds it (an
    /// inactive template where the field names a prefab), or the root or UI window that holds the only one of
    /// that script type (an engine part such as a camera, canvas or transform is the field's own).
    /// Asset fields get the asset of that name or type from data/, else a blank asset shared by
    /// every field of that name; art (materials, textures, sprites...) is blank the same way. What a
    /// scene file holds beyond that (rows of UI elements, plain values, fields left empty) comes
    /// from data/Scene.json: for a component type, its fields' content, the listeners of its
    /// controls, whether its objects start active and the scripts they hold too (see README).
    /// </summary>
    public class SceneBuilder
    {
        private readonly AssetLibrary Assets;
        private readonly List<GameObject> Roots = new List<GameObject>();
        private readonly List<GameObject> Shared = new List<GameObject>();
        private readonly Dictionary<(Type, string), Object> BlankAssets = new Dictionary<(Type, string), Object>();
        private readonly JObject Scene;
        private readonly List<(Component Owner, string Path, JToken Value)> Wires = new List<(Component, string, JToken)>();

        /// <summary>
        /// The key of data/Scene.json that says whether the objects holding a type start active.
        /// </summary>
        private const string ActiveKey = "m_IsActive";

        /// <summary>
        /// The key of data/Scene.json that names the scripts that the objects holding a type hold too.
        /// </summary>
        private const string ComponentsKey = "m_Components";

        /// <summary>
        /// The key of data/Scene.json that names the scripts of the UI root's other windows.
        /// </summary>
        private const string ChildrenKey = "m_Children";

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
            Shared.Add(root);
            return root;
        }

        /// <summary>
        /// Adds the UI root's windows before anything else is filled: a child for each script that
        /// data/Scene.json lists as the root's children (found by the game in the scene rather than
        /// through a field) and for each empty field of the root's scripts that names a game view
        /// (not a widget of the VM library), each the scene's one of its type.
        /// </summary>
        public void AddWindows(GameObject uiRoot)
        {
            foreach (var component in uiRoot.GetComponents<Component>())
            {
                foreach (var name in SceneContent(component.GetType()).TryGetValue(ChildrenKey, out var children) ? children.Values<string>() : Enumerable.Empty<string>())
                {
                    Shared.Add(CreateChild(uiRoot.transform, name, false, true));
                    Shared[Shared.Count - 1].AddComponent(GameTypes.Find(name));
                }
            }
            foreach (var component in uiRoot.GetComponents<Component>())
            {
                foreach (var field in SerializedFields(component.GetType()).Where(f => IsWindow(f.FieldType) && !(f.GetValue(component) is Object o && o)))
                {
                    var window = CreateChild(component, Name(field), false);
                    field.SetValue(component, window.AddComponent(field.FieldType));
                    Shared.Add(window);
                }
            }
        }

        /// <summary>
        /// Gives the blank prefabs of the assets the scripts that data/Scene.json names for the
        /// asset's type under "FIELD.m_Components", filled as scene objects are.
        /// </summary>
        public void FillPrefabs()
        {
            foreach (var asset in Assets.All)
            {
                foreach (var entry in SceneContent(asset.GetType()).Where(c => c.Key.EndsWith("." + ComponentsKey)))
                {
                    var prefab = Get(asset, entry.Key.Substring(0, entry.Key.Length - ComponentsKey.Length - 1)) switch
                    {
                        GameObject o => o,
                        Component c => c ? c.gameObject : null,
                        _ => null
                    };
                    foreach (var type in prefab ? entry.Value.Values<string>().Select(ScriptType) : Enumerable.Empty<Type>())
                    {
                        Fill(prefab.GetComponent(type) ?? prefab.AddComponent(type), new HashSet<Type> { type });
                    }
                }
            }
        }

        private static bool IsWindow(Type type) => typeof(MonoBehaviour).IsAssignableFrom(type) && !type.IsAbstract && !type.ContainsGenericParameters
                                                   && type.Assembly == typeof(PCGameController).Assembly && type.Namespace != nameof(VM);

        /// <summary>
        /// Fills the empty serialized fields of every root's and window's components, down the
        /// tree it creates, then applies the paths of data/Scene.json (scripts first), and those of
        /// the scripts they add.
        /// </summary>
        public void FillFields()
        {
            foreach (var shared in Shared.ToList())
            {
                foreach (var component in shared.GetComponents<Component>())
                {
                    Fill(component, new HashSet<Type> { component.GetType() });
                }
            }
            for (int applied = 0; applied < Wires.Count;)
            {
                var round = Wires.Skip(applied).OrderBy(w => !w.Path.EndsWith(ComponentsKey)).ToList();
                applied = Wires.Count;
                foreach (var wire in round.SelectMany(Expand).ToList())
                {
                    Apply(wire.Owner, wire.Path.Split('/', '.'), wire.Value);
                }
            }
        }

        /// <summary>
        /// What a path key of data/Scene.json says of the member at its end: the scripts the object
        /// there holds too, whether it starts active, the listeners of an event, else its value.
        /// </summary>
        private void Apply(Component owner, string[] path, JToken value)
        {
            var holder = path.SkipLast(1).Aggregate((object)owner, (h, m) => h == null ? null : Get(h, m));
            var member = path.Last();
            if (holder == null)
            {
                // A field that the scene leaves empty (as a derived script's own key may) holds nothing.
                return;
            }
            var holderObject = holder as GameObject ?? ((Component)holder).gameObject;
            if (member == ActiveKey)
            {
                holderObject.SetActive((bool)value);
            }
            else if (member == ComponentsKey)
            {
                int children = holderObject.transform.childCount;
                foreach (var name in value.Values<string>())
                {
                    AddScript(holderObject, ScriptType(name));
                }
                while (holderObject.transform.childCount > children && holderObject != owner.gameObject)
                {
                    holderObject.transform.GetChild(children).SetParent(owner.transform, false);
                }
            }
            else if (Get(holder, member) is UnityEventBase unityEvent)
            {
                foreach (var call in value.Type == JTokenType.Array ? value.Values<string>() : new[] { (string)value })
                {
                    AddCall(owner, unityEvent, call);
                }
            }
            else if (value.Type == JTokenType.String && MemberType(holder.GetType(), member) != typeof(string) && OwnerHolds(owner, ((string)value).Split('/', '.')[0]))
            {
                Set(holder, member, ((string)value).Split('/', '.').Aggregate((object)owner, Get));
            }
            else
            {
                var field = Field(holder.GetType(), member);
                Set(holder, member, field != null && holder is Component component ? ContentValue(component, field, value, new HashSet<Type>()) : value);
            }
        }

        /// <summary>
        /// Whether the name is a field of the script or a script its object holds.
        /// </summary>
        private static bool OwnerHolds(Component owner, string name) =>
            Field(owner.GetType(), name) != null || ScriptType(name) is Type type && owner.GetComponent(type) != null;

        private Component AddScript(GameObject gameObject, Type type, HashSet<Type> ancestors = null)
        {
            var script = gameObject.AddComponent(type);
            Fill(script, new HashSet<Type>(ancestors ?? Enumerable.Empty<Type>()) { type });
            return script;
        }

        /// <summary>
        /// A path through a list written with "*" stands for each of its items, and a "*" in the
        /// value for that item's index.
        /// </summary>
        private IEnumerable<(Component Owner, string Path, JToken Value)> Expand((Component Owner, string Path, JToken Value) wire)
        {
            var star = wire.Path.IndexOf('*');
            if (star < 0)
            {
                return new[] { wire };
            }
            var list = (IList)wire.Path.Substring(0, star - 1).Split('/', '.').Aggregate((object)wire.Owner, Get);
            var value = wire.Value.ToString(Newtonsoft.Json.Formatting.None);
            return Enumerable.Range(0, list.Count).Select(i => (wire.Owner, wire.Path.Replace("*", i.ToString()), JToken.Parse(value.Replace("*", i.ToString()))));
        }

        private const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        /// <summary>
        /// A list's item, a field's or property's value (a property's backing field too), else the
        /// script of that name on the object, added there if it lacks it ("Type[i]": the i-th of
        /// them); a name that is no script's: the object's child of that name, made if missing (a
        /// control that no field holds, as a handler's toggle).
        /// </summary>
        private object Get(object holder, string member)
        {
            if (holder is IList list && int.TryParse(member, out var index))
            {
                return list[index];
            }
            var field = Field(holder.GetType(), member);
            if (field == null && holder.GetType().GetProperty(member, Members) == null)
            {
                var gameObject = holder as GameObject ?? ((Component)holder).gameObject;
                var open = member.EndsWith("]") ? member.IndexOf('[') : member.Length;
                if (ScriptType(member.Substring(0, open)) == null)
                {
                    return gameObject.transform.Find(member)?.gameObject ?? CreateChild(gameObject.transform, member, false, true);
                }
                var scripts = gameObject.GetComponents(ScriptType(member.Substring(0, open)));
                return open < member.Length ? scripts[int.Parse(member.Substring(open + 1, member.Length - open - 2))]
                    : scripts.FirstOrDefault() ?? AddScript(gameObject, ScriptType(member));
            }
            return field != null ? field.GetValue(holder) : Property(holder.GetType(), member).GetValue(holder);
        }

        /// <summary>
        /// A script type by name: the game's, else the stand-in engine's.
        /// </summary>
        private static Type ScriptType(string name) => GameTypes.Find(name) ?? typeof(Button).Assembly.GetTypes().FirstOrDefault(t => t.Name == name);

        /// <summary>
        /// Reads plain values as Unity serializes them: public and [SerializeField] fields.
        /// </summary>
        private static readonly Newtonsoft.Json.JsonSerializer Serializer =
            Newtonsoft.Json.JsonSerializer.Create(new Newtonsoft.Json.JsonSerializerSettings { ContractResolver = new AssetLibrary.SerializedFieldsResolver() });

        /// <summary>
        /// Sets a field or property to an object of the scene, or to a plain value from the file.
        /// </summary>
        private static void Set(object holder, string member, object value)
        {
            var field = Field(holder.GetType(), member);
            var property = field == null ? Property(holder.GetType(), member) : null;
            value = value is JToken token ? token.ToObject(field?.FieldType ?? property.PropertyType, Serializer) : value;
            if (field != null)
            {
                field.SetValue(holder, value);
            }
            else
            {
                property.SetValue(holder, value);
            }
        }

        private static Type MemberType(object holder, string member) => Field(holder.GetType(), member)?.FieldType ?? Property(holder.GetType(), member).PropertyType;

        private static FieldInfo Field(Type type, string name)
        {
            for (var t = type; t != null; t = t.BaseType)
            {
                var field = t.GetField(name, Members | BindingFlags.DeclaredOnly) ?? t.GetField($"<{name}>k__BackingField", Members | BindingFlags.DeclaredOnly);
                if (field != null)
                {
                    return field;
                }
            }
            return null;
        }

        private static Type MemberType(Type type, string name) => Field(type, name)?.FieldType ?? Property(type, name).PropertyType;

        private static PropertyInfo Property(Type type, string name) => type.GetProperty(name, Members) ?? throw new ArgumentException($"{type.Name} has no {name}");

        /// <summary>
        /// Adds a call written "Method", "Type.Method" or either with a fixed argument,
        /// "Method(2)", "Method()", "Method(Type)" for a script, "Method(Type.Member)" for what that
        /// member of the nearest such script holds when the call runs: a public method of the owner,
        /// or of the nearest script (the game's or the engine's) of that type (on the owner, up its
        /// parents, down its children, else the scene's one, else one of the scenes loaded), or of
        /// the owner's GameObject.
        /// </summary>
        private void AddCall(Component owner, UnityEventBase unityEvent, string call)
        {
            var open = call.IndexOf('(');
            var name = open < 0 ? call : call.Substring(0, open);
            var dot = name.LastIndexOf('.');
            var typeName = dot < 0 ? null : name.Substring(0, dot);
            var type = dot < 0 ? owner.GetType() : typeName == nameof(GameObject) ? typeof(GameObject) : ScriptType(typeName);
            Object target = type == typeof(GameObject) ? owner.gameObject : Nearest(owner, type);
            var method = name.Substring(dot + 1);
            object[] arguments = null;
            if (open >= 0)
            {
                var argument = call.Substring(open + 1, call.Length - open - 2);
                var parameter = type.GetMethods().First(m => m.Name == method && m.GetParameters().Length == (argument.Length > 0 ? 1 : 0)).GetParameters();
                var source = argument.Split('.');
                arguments = argument.Length == 0 ? Array.Empty<object>()
                    : source.Length == 2 && GameTypes.Find(source[0]) != null ? new object[] { new MemberArgument { Source = Nearest(owner, GameTypes.Find(source[0])), Member = source[1] } }
                    : new[] { typeof(Component).IsAssignableFrom(parameter[0].ParameterType) ? Nearest(owner, GameTypes.Find(argument)) : JToken.Parse(argument).ToObject(parameter[0].ParameterType) };
            }
            unityEvent.AddPersistentCall(target, method, arguments);
        }

        private Component Nearest(Component owner, Type type) =>
            owner.GetComponentsInParent<Component>(true).Concat(owner.GetComponentsInChildren<Component>(true)).FirstOrDefault(type.IsInstanceOfType)
            ?? Shared.SelectMany(r => r.GetComponents<Component>()).SingleOrDefault(type.IsInstanceOfType)
            ?? (Component)Object.FindObjectOfType(type) ?? (Component)Object.FindObjectsOfType(type, true).FirstOrDefault();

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
            if (content.TryGetValue(ActiveKey, out var active))
            {
                component.gameObject.SetActive((bool)active);
            }
            foreach (var name in content.TryGetValue(ComponentsKey, out var components) ? components.Values<string>() : Enumerable.Empty<string>())
            {
                AddScript(component.gameObject, ScriptType(name), ancestors);
            }
            foreach (var wire in content.Where(c => c.Key.IndexOfAny(new[] { '.', '/' }) >= 0))
            {
                Wires.Add((component, wire.Key, wire.Value));
            }
            foreach (var field in SerializedFields(component.GetType()))
            {
                if (content.TryGetValue(Name(field), out var token))
                {
                    if (typeof(UnityEventBase).IsAssignableFrom(field.FieldType))
                    {
                        Wires.Add((component, Name(field), token));
                    }
                    else
                    {
                        field.SetValue(component, ContentValue(component, field, token, ancestors));
                    }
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
                return Assets.Find(type, Name(field)) ?? BlankAsset(type, Name(field));
            }
            if (typeof(Object).IsAssignableFrom(type) && !typeof(Component).IsAssignableFrom(type) && type != typeof(GameObject) && !type.IsAbstract)
            {
                return BlankAsset(type, Name(field));
            }
            bool isPrefab = IsPrefab(field);
            if (type == typeof(GameObject))
            {
                return CreateChild(owner, Name(field), isPrefab);
            }
            if (!typeof(Component).IsAssignableFrom(type) || type.IsAbstract || type.ContainsGenericParameters)
            {
                return null;
            }
            var single = Shared.SelectMany(r => r.GetComponents<Component>()).Where(type.IsInstanceOfType).ToList();
            if (single.Count == 1 && type.Assembly == typeof(PCGameController).Assembly)
            {
                return single[0];
            }
            if (ancestors.Contains(type))
            {
                return owner.GetComponentsInParent<Component>(true).FirstOrDefault(type.IsInstanceOfType);
            }
            return CreateComponent(CreateChild(owner, Name(field), isPrefab, type == typeof(RectTransform)), type, ancestors);
        }

        /// <summary>
        /// A field's name as the scene file holds it: a property's name for its backing field.
        /// </summary>
        private static string Name(FieldInfo field) => field.Name.StartsWith("<") ? field.Name.Substring(1, field.Name.IndexOf('>') - 1) : field.Name;

        private static bool IsPrefab(FieldInfo field) => IsPrefab(field.Name);

        private static bool IsPrefab(string name) => name.IndexOf("Prefab", StringComparison.OrdinalIgnoreCase) >= 0
                                                     || name.IndexOf("Template", StringComparison.OrdinalIgnoreCase) >= 0;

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
        /// A number for a list of scene objects: that many, under a child named after the field
        /// (a row of toggles is one toggle group with its first toggle on, as the game's settings
        /// rows are); a list of names: one object each, so named (holding the script of that name where one derives
        /// from the list's type; for a list of plain entries holding a GameObject, one entry each
        /// pointing at that child); names of scripts by key, for a dictionary of scripts: one
        /// object each, named after its key; a type name for a component: the object's own script of that
        /// type, else a child holding that (derived) script; a name for an asset: that asset of
        /// data/; null: the field stays empty; else the plain value.
        /// </summary>
        private object ContentValue(Component owner, FieldInfo field, JToken token, HashSet<Type> ancestors)
        {
            var type = field.FieldType;
            if (token.Type == JTokenType.String && typeof(Component).IsAssignableFrom(type))
            {
                return owner.GetComponent(ScriptType((string)token)) ?? CreateComponent(CreateChild(owner, Name(field), IsPrefab(field)), ScriptType((string)token), ancestors);
            }
            if (token.Type == JTokenType.String && typeof(ScriptableObject).IsAssignableFrom(type))
            {
                return Assets.Find((string)token);
            }
            if (token.Type == JTokenType.Object && typeof(IDictionary).IsAssignableFrom(type) && typeof(Component).IsAssignableFrom(type.GetGenericArguments()[1]))
            {
                var dictionary = (IDictionary)Activator.CreateInstance(type);
                foreach (var entry in ((JObject)token).Properties())
                {
                    dictionary[new JValue(entry.Name).ToObject(type.GetGenericArguments()[0])] = CreateComponent(CreateChild(owner, entry.Name, IsPrefab(field)), ScriptType((string)entry.Value), ancestors);
                }
                return dictionary;
            }
            var elementType = type.IsArray ? type.GetElementType() : type.IsGenericType ? type.GetGenericArguments()[0] : null;
            bool holdsObjects = elementType != null && !typeof(Object).IsAssignableFrom(elementType) && elementType.IsDefined(typeof(SerializableAttribute))
                                && elementType.GetFields().Any(f => f.FieldType == typeof(GameObject));
            if (token.Type != JTokenType.Integer && token.Type != JTokenType.Array || elementType == null
                || elementType != typeof(GameObject) && !typeof(Component).IsAssignableFrom(elementType) && !holdsObjects)
            {
                return Assets.ToValue(token, type);
            }
            var row = CreateChild(owner, Name(field), false);
            var names = token.Type == JTokenType.Array ? token.Values<string>().ToArray() : Enumerable.Range(0, (int)token).Select(i => i.ToString()).ToArray();
            var items = Array.CreateInstance(elementType, names.Length);
            var group = elementType == typeof(Toggle) ? row.AddComponent<ToggleGroup>() : null;
            for (int i = 0; i < items.Length; i++)
            {
                var child = CreateChild(row.transform, names[i], false);
                var itemType = GameTypes.Find(names[i]) is Type named && elementType.IsAssignableFrom(named) ? named : elementType;
                items.SetValue(elementType == typeof(GameObject) ? child : holdsObjects ? HoldingObject(elementType, child) : CreateComponent(child, itemType, ancestors), i);
                if (group != null)
                {
                    ((Toggle)items.GetValue(i)).group = group;
                    ((Toggle)items.GetValue(i)).SetIsOnWithoutNotify(i == 0);
                }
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

        /// <summary>
        /// A plain entry of a list whose GameObject fields point at the given child.
        /// </summary>
        private static object HoldingObject(Type type, GameObject child)
        {
            var item = Activator.CreateInstance(type);
            foreach (var field in type.GetFields().Where(f => f.FieldType == typeof(GameObject)))
            {
                field.SetValue(item, child);
            }
            return item;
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
