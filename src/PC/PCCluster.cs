/*
 * Holds one district's tile set, centre, colour and founding region, and owns its citizen,
 * building and disease managers, which Create wires to it. Activity is worked out again from the
 * buildings by RefreshActive and announced only when it changes. Shelter and workforce slot counts
 * are summed fresh from the built buildings on every call. Selection methods set a flag and raise
 * the matching event, and Dispose raises its event before the tiles are cleared and the object is
 * destroyed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PC.Citizens;
using PC.TerrainGrid;
using UnityEngine;

namespace PC
{
    /// <summary>
    /// A district: the land reached from its centre tile without crossing a wall, its citizens,
    /// buildings and health. It is active once a storage stands in it. Its selection in the
    /// districts view raises its events.
    /// </summary>
    public class PCCluster : ScriptableObject, IClusterData
    {
        private string NameKey;
        private bool _Active;

        public HashSet<PCTerrainGridTile> Tiles { get; } = new HashSet<PCTerrainGridTile>();
        public PCTerrainGridTile CenterTile { get; private set; }
        public int ColorIndex { get; private set; }

        /// <summary>
        /// The land region the district was founded on.
        /// </summary>
        public int BaseRegionAvailabilityID { get; private set; }

        public PCClusterCitizenManager ClusterCitizenManager { get; private set; }
        public PCClusterBuildingManager ClusterBuildingManager { get; private set; }
        public PCClusterDiseaseManager ClusterDiseaseManager { get; private set; }
        public bool IsSelected { get; private set; }
        public bool IsSpecialSelected { get; private set; }

        public event Action<PCCluster> EventNonSerializedClusterActiveChanged;
        public event Action<PCCluster> EventNonSerializedClusterSelected;
        public event Action<PCCluster> EventNonSerializedClusterDeselected;
        public event Action<PCCluster> EventNonSerializedClusterSpecialSelected;
        public event Action<PCCluster> EventNonSerializedClusterSpecialDeselected;
        public event Action<PCCluster> EventNonSerializedClusterDisposed;

        public static PCCluster Create(PCTerrainGridTile centerTile, int colorIndex, string nameKey, PCBuildingManager buildingManager)
        {
            var cluster = CreateInstance<PCCluster>();
            cluster.CenterTile = centerTile;
            cluster.ColorIndex = colorIndex;
            cluster.NameKey = nameKey;
            // Copied once at founding, so later changes to the centre tile's region are not
            // reflected here.
            cluster.BaseRegionAvailabilityID = centerTile.RegionAvailabilityID;
            // Must come after NameKey is set, because GetClusterName reads it.
            cluster.name = cluster.GetClusterName();
            cluster.ClusterCitizenManager = PCClusterCitizenManager.Create(cluster);
            cluster.ClusterBuildingManager = new PCClusterBuildingManager(cluster, buildingManager);
            cluster.ClusterDiseaseManager = new PCClusterDiseaseManager(cluster);
            return cluster;
        }

        public PCCluster GetCluster() => this;

        /// <summary>
        /// When the translation lookup yields null, the raw key itself is used as the name.
        /// </summary>
        public string GetClusterName() => NameKey.GetTranslationFromId() ?? NameKey;

        /// <summary>
        /// Null-safe; a tile counts only if it has been added to Tiles.
        /// </summary>
        public bool IsInRange(PCTerrainGridTile tile) => tile != null && Tiles.Contains(tile);

        /// <summary>
        /// The district's tiles with a neighbour outside it.
        /// </summary>
        public IEnumerable<PCTerrainGridTile> EdgeTiles => Tiles.Where(t => t.GetHorizontalAndVerticalNeighborTiles().Count < 4
                                                                             || t.GetHorizontalAndVerticalNeighborTiles().Any(n => !Tiles.Contains(n)));

        #region Activity

        /// <summary>
        /// Whether a storage stands in the district.
        /// </summary>
        public bool Active
        {
            get => _Active;
            private set
            {
                // The event fires only on a real change, so repeated RefreshActive calls with the
                // same outcome stay silent.
                if (_Active != value)
                {
                    _Active = value;
                    EventNonSerializedClusterActiveChanged?.Invoke(this);
                }
            }
        }

        /// <summary>
        /// Active, or holding the settlers' first camp.
        /// </summary>
        public bool IsActiveOrHasEncampment => Active || ClusterBuildingManager.HasEncampment;

        /// <summary>
        /// Works out whether the district is active from the buildings standing in it.
        /// </summary>
        public void RefreshActive()
        {
            // A warehouse still under construction does not count, and a building instance whose
            // Building reference is missing is skipped. For example, one finished warehouse plus
            // one unfinished one gives true.
            Active = ClusterBuildingManager.BuildingInstances.Any(b => b.Building && b.Building.IsWarehouse() && b.GetStructureInstance().IsBuiltStructure());
        }

        #endregion

        #region Slots

        /// <summary>
        /// Only finished buildings that have a Building asset add capacity or occupants to the slot
        /// counts below.
        /// </summary>
        private IEnumerable<PCBuildingInstance> BuiltBuildings => ClusterBuildingManager.BuildingInstances.Where(b => b.Building && b.GetStructureInstance().IsBuiltStructure());

        private static bool IsShelterFunction(PCBuildingFunction function) =>
            function.Type == PCDataBuildingsModesTuple.EFunctionType.Shelter || function.Type == PCDataBuildingsModesTuple.EFunctionType.Shack;

        /// <summary>
        /// Adds the Capacity of every Shelter or Shack function across built buildings. For
        /// example, two built buildings, each with one shelter function of capacity 4, give 8.
        /// </summary>
        public int GetShelterSlotsInClusterCount() => BuiltBuildings.Sum(b => b.Building.Functions.Where(IsShelterFunction).Sum(f => f.Capacity));

        /// <summary>
        /// Citizens inside built shack-or-shelter buildings are subtracted, and the result is
        /// clamped at 0. With 8 slots and 10 occupants this returns 0, not -2.
        /// </summary>
        public int GetAvailableShelterSlotsInClusterCount() =>
            Mathf.Max(0, GetShelterSlotsInClusterCount() - BuiltBuildings.Where(b => b.Building.IsShackOrShelter()).Sum(b => b.GetCitizensInside().Count()));

        /// <summary>
        /// Every function that is not a shelter or shack counts as work and adds its
        /// GetWorkforceSlots().
        /// </summary>
        public int GetWorkforceSlotsInClusterCount() => BuiltBuildings.Sum(b => b.Building.Functions.Where(f => !IsShelterFunction(f)).Sum(f => f.GetWorkforceSlots()));

        /// <summary>
        /// Occupants of the built non-shelter buildings are taken away, clamped at 0 the same way.
        /// </summary>
        public int GetAvailableWorkforceSlotsInClusterCount() =>
            Mathf.Max(0, GetWorkforceSlotsInClusterCount() - BuiltBuildings.Where(b => !b.Building.IsShackOrShelter()).Sum(b => b.GetCitizensInside().Count()));

        #endregion

        #region Selection

        /// <summary>
        /// The selection methods do not check the current state, so calling one twice raises its
        /// event twice.
        /// </summary>
        public void SelectCluster()
        {
            IsSelected = true;
            EventNonSerializedClusterSelected?.Invoke(this);
        }

        public void DeselectCluster()
        {
            IsSelected = false;
            EventNonSerializedClusterDeselected?.Invoke(this);
        }

        public void SpecialSelectCluster()
        {
            IsSpecialSelected = true;
            EventNonSerializedClusterSpecialSelected?.Invoke(this);
        }

        public void SpecialDeselectCluster()
        {
            IsSpecialSelected = false;
            EventNonSerializedClusterSpecialDeselected?.Invoke(this);
        }

        #endregion

        /// <summary>
        /// Ends the district: its listeners hear of it and its tiles are let go.
        /// </summary>
        public void Dispose()
        {
            // Listeners run before the tiles are cleared, so they can still read Tiles. After
            // Destroy takes effect, Unity's boolean checks on this object turn false.
            EventNonSerializedClusterDisposed?.Invoke(this);
            Tiles.Clear();
            Destroy(this);
        }
    }
}
