using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using UnityEngine;
using Object = UnityEngine.Object;

namespace PC.Host
{
    /// <summary>
    /// The game's assets, read from data/ the way Unity deserializes them: each file
    /// data/TYPE/NAME.json is a scriptable object of the game's type TYPE named NAME, its serialized
    /// fields filled from the JSON. A string where an asset is expected names another asset.
    /// </summary>
    public class AssetLibrary
    {
        private readonly Dictionary<string, ScriptableObject> ByName = new Dictionary<string, ScriptableObject>();

        public IReadOnlyCollection<ScriptableObject> All => ByName.Values;

        public static string FindDataFolder()
        {
            for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
            {
                if (File.Exists(Path.Combine(dir.FullName, "PC.sln")))
                {
                    return Path.Combine(dir.FullName, "data");
                }
            }
            return Path.Combine(Directory.GetCurrentDirectory(), "data");
        }

        public static AssetLibrary Load(string dataFolder)
        {
            var library = new AssetLibrary();
            var files = Directory.GetFiles(dataFolder, "*.json", SearchOption.AllDirectories)
                .Select(f => (Path: f, Type: GameTypes.Find(Path.GetFileName(Path.GetDirectoryName(f)))))
                .Where(f => f.Type != null && typeof(ScriptableObject).IsAssignableFrom(f.Type))
                .ToList();
            foreach (var file in files)
            {
                var asset = ScriptableObject.CreateInstance(file.Type);
                asset.name = Path.GetFileNameWithoutExtension(file.Path);
                library.ByName[asset.name] = asset;
                Resources.Register(asset.name, asset);
            }
            var serializer = JsonSerializer.Create(new JsonSerializerSettings
            {
                ContractResolver = new SerializedFieldsResolver(),
                Converters = { new AssetReferenceConverter(library) }
            });
            foreach (var file in files)
            {
                using var reader = new JsonTextReader(new StreamReader(file.Path));
                serializer.Populate(reader, library.ByName[Path.GetFileNameWithoutExtension(file.Path)]);
            }
            library.AddPlaceholderPrefabs();
            return library;
        }

        /// <summary>
        /// Art is not part of data/: each prefab an asset names gets a blank template, kept under
        /// an inactive root, and each sprite or material a blank one of its own.
        /// </summary>
        private void AddPlaceholderPrefabs()
        {
            var prefabs = new GameObject("Prefabs");
            prefabs.SetActive(false);
            foreach (var asset in ByName.Values)
            {
                foreach (var field in new SerializedFieldsResolver().Fields(asset.GetType()))
                {
                    var type = field.FieldType;
                    if (field.GetValue(asset) is Object existing && existing
                        || !(type == typeof(GameObject) || type == typeof(Sprite) || type == typeof(Material) || typeof(Component).IsAssignableFrom(type) && !type.IsAbstract))
                    {
                        continue;
                    }
                    if (type == typeof(Sprite) || type == typeof(Material))
                    {
                        var art = type == typeof(Sprite) ? (Object)Sprite.Create(null, default, default) : new Material((Shader)null);
                        art.name = $"{asset.name}.{field.Name}";
                        field.SetValue(asset, art);
                        continue;
                    }
                    var template = new GameObject($"{asset.name}.{field.Name}");
                    template.transform.SetParent(prefabs.transform, false);
                    field.SetValue(asset, type == typeof(GameObject) ? template : typeof(Transform).IsAssignableFrom(type) ? template.transform : template.AddComponent(type));
                }
            }
        }

        public ScriptableObject Find(string name) => ByName.TryGetValue(name, out var asset) ? asset : null;

        /// <summary>
        /// A value read as the type, a string where an asset is expected naming that asset.
        /// </summary>
        public object ToValue(Newtonsoft.Json.Linq.JToken token, Type type) =>
            token.ToObject(type, JsonSerializer.Create(new JsonSerializerSettings { Converters = { new AssetReferenceConverter(this) } }));

        /// <summary>
        /// The asset of the type with the given name, else the only one of that type.
        /// </summary>
        public ScriptableObject Find(Type type, string name)
        {
            var asset = Find(name);
            if (asset != null && type.IsInstanceOfType(asset))
            {
                return asset;
            }
            var ofType = ByName.Values.Where(type.IsInstanceOfType).ToList();
            return ofType.Count == 1 ? ofType[0] : null;
        }

        /// <summary>
        /// Unity's serialized fields: public ones and those marked [SerializeField].
        /// </summary>
        internal class SerializedFieldsResolver : DefaultContractResolver
        {
            /// <summary>
            /// The serialized fields, and an object's name, which Unity keeps with it too.
            /// </summary>
            protected override List<MemberInfo> GetSerializableMembers(Type objectType) =>
                Fields(objectType).Cast<MemberInfo>().Concat(typeof(Object).IsAssignableFrom(objectType) ? new[] { objectType.GetProperty(nameof(Object.name)) } : Array.Empty<MemberInfo>()).ToList();

            public IEnumerable<FieldInfo> Fields(Type objectType)
            {
                for (var t = objectType; t != null && t != typeof(ScriptableObject) && t != typeof(object); t = t.BaseType)
                {
                    foreach (var field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .Where(f => !f.IsInitOnly && (f.IsPublic || f.IsDefined(typeof(SerializeField)))))
                    {
                        yield return field;
                    }
                }
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var property = base.CreateProperty(member, memberSerialization);
                property.Readable = property.Writable = true;
                return property;
            }
        }

        private class AssetReferenceConverter : JsonConverter
        {
            private readonly AssetLibrary Library;

            public AssetReferenceConverter(AssetLibrary library)
            {
                Library = library;
            }

            public override bool CanConvert(Type objectType) => typeof(Object).IsAssignableFrom(objectType);

            /// <summary>
            /// A string names an asset; an object is a new one of the type with those values of its
            /// serialized fields (a clip, a sprite...).
            /// </summary>
            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                if (reader.TokenType != JsonToken.StartObject)
                {
                    return reader.Value is string name ? Library.Find(name) : null;
                }
                var value = typeof(ScriptableObject).IsAssignableFrom(objectType) ? ScriptableObject.CreateInstance(objectType) : (Object)Activator.CreateInstance(objectType, true);
                JsonSerializer.Create(new JsonSerializerSettings { ContractResolver = new SerializedFieldsResolver(), Converters = { this } }).Populate(reader, value);
                return value;
            }

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) => writer.WriteValue(((Object)value).name);
        }
    }
}
