using System;
using System.Collections.Generic;
using UnityEngine;

namespace PC.TerrainGrid
{
    /// <summary>
    /// The run-time data of the grid: which closed terrains are unlocked and whether the grid
    /// overlay is shown.
    /// </summary>
    public class PCTerrainGridManagerState : ScriptableObject
    {
        public HashSet<int> UnlockedTerrains { get; } = new HashSet<int>();
        public bool IsGridMaterialVisible { get; private set; }

        #region Camera

        public Vector3 CameraTargetPosition;
        public Quaternion CameraTargetRotation = Quaternion.identity;
        public Vector3 CameraLocalPosition;

        #endregion

        public event Action<bool> EventGridMaterialVisibleChanged;

        public bool IsTerrainUnlocked(int terrainID) => UnlockedTerrains.Contains(terrainID);

        public void NotifyGridMaterialVisibleChanged(bool visible)
        {
            IsGridMaterialVisible = visible;
            EventGridMaterialVisibleChanged?.Invoke(visible);
        }
    }
}
