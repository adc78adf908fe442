using System;
using System.Collections.Generic;
using System.Linq;
using PC.TechTree;
using PC.TerrainGrid;
using PC.WorldView;
using UnityEngine;
using VM;

namespace PC.Logistics
{
    /// <summary>
    /// A road archetype, read from data/ (its data in its asset): what the player lays tile by
    /// tile, as a road, a bridge, a platform, a district wall or a connector of regions; its
    /// size, look and costs, and whether a perk still locks it.
    /// </summary>
    public class PCLogisticRoad : VMSerializableScriptableObject, IBuildableArchetype, IVisibleArchetype, IPerkLock, IStructureDetailsProvider
    {
        public PCLogisticRoadAsset Asset;

        private PCLogisticManager Manager;
        private PCTilesDefinitionsGroupInstance TilesGroup;
        private readonly List<Action<IPerkLock>> UnlockListeners = new List<Action<IPerkLock>>();
        private bool WasPerkLocked;

        public void Initialize(PCLogisticManager manager)
        {
            Manager = manager;
            TilesGroup = null;
            UnlockListeners.Clear();
            WasPerkLocked = IsPerkLocked();
        }

        public string GetAssetID() => Asset.ID;

        public string GetNameKey() => Asset.NameKey;

        public PCBuildingUiCategoryAsset Category => Asset.Category;

        public PCBuilding ProvideBuilding => null;

        public PCBuildingInstance ProvideBuildingInstance => null;

        public PCStructureInstance ProvideStructureInstance => null;

        public PCLogisticRoad ProvideRoad => this;

        #region Kind

        public bool IsBridge() => Asset.Kind == PCLogisticRoadAsset.ERoadKind.Bridge;

        public bool IsPlatform() => Asset.Kind == PCLogisticRoadAsset.ERoadKind.Platform;

        public bool IsWall() => Asset.Kind == PCLogisticRoadAsset.ERoadKind.Wall;

        public bool IsRegionsConnector() => Asset.Kind == PCLogisticRoadAsset.ERoadKind.RegionsConnector;

        /// <summary>
        /// The connector of regions laid where this road can't stand, if any.
        /// </summary>
        public PCLogisticRoad GetRelatedConnector => Manager && Manager.TryGetLogisticRoad(Asset.RelatedConnector, out var connector) ? connector : null;

        public float GetCurrentHealth() => Asset.Health;

        #endregion

        #region Size and look

        public int GetWidth() => Asset.Width;

        public int GetLength() => Asset.Length;

        public Vector2Int GetSize() => new Vector2Int(GetWidth(), GetLength());

        public GameObject GetPrefab() => Asset.Prefab;

        public Color GetPrimitiveColor() => Asset.PrimitiveColor;

        public bool PrefabUseLegacyWorldScale() => false;

        public List<PCTilesDefinitionsGroupInstance> TilesGroups => new List<PCTilesDefinitionsGroupInstance> { GetFirstTilesGroup() };

        public PCTilesDefinitionsGroupInstance GetFirstTilesGroup() => TilesGroup ??= new PCTilesDefinitionsGroupInstance(Asset.BuildableTiles.Where(t => t));

        public EVisibleObjectType GetVisibleObjectType() => EVisibleObjectType.Structure;

        public EStructureType GetStructureType() => EStructureType.Logistics;

        #endregion

        #region Building it

        public PCResourceSet GetConstructionMaterials() => PCResourceSet.Create(Manager ? Manager.ResourceManager : null, Asset.ConstructionMaterials);

        public bool IsBuildable() => Asset.Constructable;

        public bool CanBuildNow() => IsBuildable() && !IsPerkLocked();

        public bool IsPerkLocked() => !string.IsNullOrEmpty(Asset.LockingPerk) && Manager && Manager.TechTreeManager && !Manager.TechTreeManager.IsPerkUnlocked(Asset.LockingPerk);

        /// <summary>
        /// Calls back once when its perk is researched.
        /// </summary>
        public void NotifyOnUnlock(Action<IPerkLock> onUnlock)
        {
            if (onUnlock != null && !UnlockListeners.Contains(onUnlock))
            {
                UnlockListeners.Add(onUnlock);
            }
        }

        /// <summary>
        /// Tells the listeners when a researched perk has unlocked it.
        /// </summary>
        public void RefreshPerkLock()
        {
            bool locked = IsPerkLocked();
            if (WasPerkLocked && !locked)
            {
                var listeners = UnlockListeners.ToList();
                UnlockListeners.Clear();
                listeners.ForEach(l => l(this));
            }
            WasPerkLocked = locked;
        }

        #endregion
    }
}
