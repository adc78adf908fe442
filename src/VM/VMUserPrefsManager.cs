using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace VM
{
    /// <summary>
    /// The user's preferences (settings that outlive a game), read and written by typed key and
    /// kept in a JSON file under the persistent data folder, which is rewritten on each change.
    /// </summary>
    public static class VMUserPrefsManager
    {
        private const string FileName = "UserPrefs.json";

        private static Dictionary<string, JToken> Values;
        private static string LoadedPath;

        private static string FilePath => Path.Combine(Application.persistentDataPath, FileName);

        public static bool HasKey<T>(UserPrefsKeys<T> key)
        {
            return Load().ContainsKey(key.Key);
        }

        /// <summary>
        /// The stored value, or the key's default when none is stored or the stored one is not of
        /// the key's type.
        /// </summary>
        public static T GetValue<T>(UserPrefsKeys<T> key)
        {
            if (!Load().TryGetValue(key.Key, out var token))
            {
                return key.DefaultValue;
            }
            try
            {
                return token.ToObject<T>();
            }
            catch (Exception exception) when (exception is JsonException || exception is FormatException
                                              || exception is InvalidCastException || exception is ArgumentException)
            {
                return key.DefaultValue;
            }
        }

        public static void SetValue<T>(UserPrefsKeys<T> key, T value)
        {
            Load()[key.Key] = value == null ? JValue.CreateNull() : JToken.FromObject(value);
            Save();
        }

        /// <summary>
        /// The values of the file in the current persistent data folder, read once per folder.
        /// </summary>
        private static Dictionary<string, JToken> Load()
        {
            if (Values != null && LoadedPath == FilePath)
            {
                return Values;
            }
            LoadedPath = FilePath;
            Values = new Dictionary<string, JToken>();
            if (File.Exists(LoadedPath))
            {
                try
                {
                    var stored = JObject.Parse(File.ReadAllText(LoadedPath));
                    foreach (var property in stored.Properties())
                    {
                        Values[property.Name] = property.Value;
                    }
                }
                catch (JsonException exception)
                {
                    Debug.LogWarning($"User preferences in {LoadedPath} could not be read and start empty: {exception.Message}");
                }
            }
            return Values;
        }

        private static void Save()
        {
            var stored = new JObject();
            foreach (var pair in Values)
            {
                stored[pair.Key] = pair.Value;
            }
            Directory.CreateDirectory(Path.GetDirectoryName(LoadedPath));
            File.WriteAllText(LoadedPath, stored.ToString(Formatting.Indented));
        }
    }
}
