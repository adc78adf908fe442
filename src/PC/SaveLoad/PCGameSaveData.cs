using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using UnityEngine;

namespace PC.SaveLoad
{
    /// <summary>
    /// What a save file holds of a game, written as JSON under the player's data folder: the time,
    /// the plain values that the managers' state objects hold, the stock and the structures standing.
    /// </summary>
    public class PCGameSaveData
    {
        public int CurrentTick;
        public float CurrentTime;

        /// <summary>
        /// For each state object, by its type's name, its public fields that hold a number, flag,
        /// text, choice or an engine value such as a position or turn.
        /// </summary>
        public Dictionary<string, Dictionary<string, JToken>> States = new Dictionary<string, Dictionary<string, JToken>>();

        /// <summary>
        /// The amount in stock of each resource, by its id.
        /// </summary>
        public Dictionary<string, int> Resources = new Dictionary<string, int>();

        public List<PCStructureSaveData> Structures = new List<PCStructureSaveData>();

        /// <summary>
        /// The mods the game ran with.
        /// </summary>
        public List<string> Mods = new List<string>();

        public static string GetPath(string saveId) => Path.Combine(Application.persistentDataPath, "Saves", saveId + ".json");

        public void Write(string saveId)
        {
            var path = GetPath(saveId);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, JsonConvert.SerializeObject(this, Formatting.Indented));
        }

        public static PCGameSaveData Read(string saveId) => JsonConvert.DeserializeObject<PCGameSaveData>(File.ReadAllText(GetPath(saveId)));

        public void AddState(ScriptableObject state)
        {
            States[state.GetType().Name] = PlainFields(state.GetType()).ToDictionary(field => field.Name,
                field => field.GetValue(state) is object value ? JToken.FromObject(value, FieldsSerializer) : JValue.CreateNull());
        }

        /// <summary>
        /// Puts back the values saved for the state object's type; a field the save lacks keeps its value.
        /// </summary>
        public void RestoreState(ScriptableObject state)
        {
            if (!States.TryGetValue(state.GetType().Name, out var values))
            {
                return;
            }
            foreach (var field in PlainFields(state.GetType()))
            {
                if (values.TryGetValue(field.Name, out var value))
                {
                    field.SetValue(state, value.ToObject(field.FieldType));
                }
            }
        }

        private static IEnumerable<FieldInfo> PlainFields(Type type) => type.GetFields(BindingFlags.Instance | BindingFlags.Public)
            .Where(field => !field.IsInitOnly && (field.FieldType.IsValueType || field.FieldType == typeof(string)));

        /// <summary>
        /// Writes an engine value by its fields, as the engine's serializer does, not by its
        /// computed members.
        /// </summary>
        private static readonly JsonSerializer FieldsSerializer = JsonSerializer.Create(new JsonSerializerSettings { ContractResolver = new DefaultContractResolver { IgnoreSerializableAttribute = false } });
    }
}
