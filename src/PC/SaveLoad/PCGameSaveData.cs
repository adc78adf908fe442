using System.IO;
using Newtonsoft.Json;
using UnityEngine;

namespace PC.SaveLoad
{
    /// <summary>
    /// What a save file holds of a game, written as JSON under the player's data folder.
    /// </summary>
    public class PCGameSaveData
    {
        public int CurrentTick;
        public float CurrentTime;

        public static string GetPath(string saveId) => Path.Combine(Application.persistentDataPath, "Saves", saveId + ".json");

        public void Write(string saveId)
        {
            var path = GetPath(saveId);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, JsonConvert.SerializeObject(this, Formatting.Indented));
        }

        public static PCGameSaveData Read(string saveId) => JsonConvert.DeserializeObject<PCGameSaveData>(File.ReadAllText(GetPath(saveId)));
    }
}
