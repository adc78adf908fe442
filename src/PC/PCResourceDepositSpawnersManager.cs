using System;
using System.Collections.Generic;
using PC.TerrainGrid;
using UnityEngine;

namespace PC
{
    /// <summary>
    /// The deposit spawners in the world; raises an event for each one made.
    /// </summary>
    public class PCResourceDepositSpawnersManager : ScriptableObject
    {
        public List<PCSpawnerInstance> Spawners { get; } = new List<PCSpawnerInstance>();

        public event Action<PCSpawnerInstance> EventNonSerializedSpawnerCreated;

        /// <summary>
        /// The manager keeps its state itself.
        /// </summary>
        public PCResourceDepositSpawnersManager GetState() => this;

        public void SetUpNewGame() => Spawners.Clear();

        public PCResourceDepositSpawnerInstance CreateSpawner(PCResourceDepositSpawnerAsset asset, PCTerrainGridTile tile)
        {
            var spawner = PCResourceDepositSpawnerInstance.Create(asset, tile);
            Spawners.Add(spawner);
            EventNonSerializedSpawnerCreated?.Invoke(spawner);
            return spawner;
        }
    }
}
