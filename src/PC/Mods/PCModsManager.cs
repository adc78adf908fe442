using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ModsToolkit;
using Newtonsoft.Json;
using UnityEngine;

namespace PC.Mods
{
    /// <summary>
    /// Finds the player's mods (one folder each under the Mods folder of the player's data) and
    /// loads their buildings' data (one JSON file each) when the scene starts.
    /// </summary>
    public class PCModsManager : MonoBehaviour
    {
        public static PCModsManager Instance { get; private set; }

        private readonly List<string> ModFolders = new List<string>();

        public event Action<ModBuildingData> BuildingModDataLoaded;

        public bool IsAnyModAvailable => ModFolders.Count > 0;

        /// <summary>
        /// The names of the mods found: their folders' names.
        /// </summary>
        public IEnumerable<string> ModNames => ModFolders.Select(Path.GetFileName);

        /// <summary>
        /// The names of the mods found, one a line, as the mods window lists them.
        /// </summary>
        public string ModsList => string.Join("\n", ModNames);

        private void Awake()
        {
            Instance = this;
        }

        private void Start()
        {
            var modsFolder = Path.Combine(Application.persistentDataPath, "Mods");
            if (!Directory.Exists(modsFolder))
            {
                return;
            }
            foreach (var folder in Directory.GetDirectories(modsFolder))
            {
                ModFolders.Add(folder);
                foreach (var file in Directory.GetFiles(folder, "*.json"))
                {
                    var building = new GameObject(Path.GetFileNameWithoutExtension(file));
                    building.transform.SetParent(transform, false);
                    var data = building.AddComponent<ModBuildingData>();
                    JsonConvert.PopulateObject(File.ReadAllText(file), data);
                    BuildingModDataLoaded?.Invoke(data);
                }
            }
        }

        private void OnDestroy()
        {
            if (Instance == this)
            {
                Instance = null;
            }
        }
    }
}
