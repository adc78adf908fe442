using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace PC
{
    /// <summary>
    /// The reach of a building, in tiles from its centre: the active range where it works fully
    /// and the full range where it still reaches, and the structures standing within each.
    /// </summary>
    public class PCBuildingRange : ScriptableObject
    {
        /// <summary>
        /// Why a structure is lit up by a range.
        /// </summary>
        public enum RangeType
        {
            Building,
            ActiveRange,
            FullRange,
            Priority
        }

        /// <summary>
        /// The two radii of a range, in tiles.
        /// </summary>
        public struct RangeData
        {
            public int ActiveRange;
            public int FullRange;

            public RangeData(int activeRange, int fullRange)
            {
                ActiveRange = activeRange;
                FullRange = fullRange;
            }
        }

        private PCStructureInstance Owner;
        private PCBuildingManager BuildingManager;
        private RangeData Data;

        /// <summary>
        /// Raised with the owner when the active range changes.
        /// </summary>
        public event Action<PCStructureInstance> ActiveRangeChangedEvent;

        public static PCBuildingRange Create(PCStructureInstance owner, PCBuildingManager buildingManager, int activeRadius, int fullRadius)
        {
            var range = CreateInstance<PCBuildingRange>();
            range.name = "Range";
            range.Owner = owner;
            range.BuildingManager = buildingManager;
            range.Data = new RangeData(activeRadius, Mathf.Max(activeRadius, fullRadius));
            return range;
        }

        public int GetActiveRadius() => Data.ActiveRange;

        public int GetFullRadius() => Data.FullRange;

        public void SetActiveRadius(int radius)
        {
            if (radius != Data.ActiveRange)
            {
                Data.ActiveRange = radius;
                Data.FullRange = Mathf.Max(Data.FullRange, radius);
                ActiveRangeChangedEvent?.Invoke(Owner);
            }
        }

        public List<PCStructureInstance> GetStructureInstancesInActiveRange() => GetStructureInstancesWithin(Data.ActiveRange);

        public List<PCStructureInstance> GetStructureInstancesInFullRange() => GetStructureInstancesWithin(Data.FullRange);

        private List<PCStructureInstance> GetStructureInstancesWithin(int radius)
        {
            if (!Owner || Owner.CenterTile == null || !BuildingManager)
            {
                return new List<PCStructureInstance>();
            }
            var center = Owner.CenterTile.GetLogisticPosition();
            return BuildingManager.GetState().CreatedStructures.Structures
                .Where(s => s && s != Owner && s.OccupiedTiles.Any(t => Vector2Int.Distance(t.GetLogisticPosition(), center) <= radius))
                .ToList();
        }
    }
}
