using System;
using System.Collections.Generic;
using System.Linq;
using PC.TerrainGrid;
using UnityEngine;

namespace PC.Logistics
{
    /// <summary>
    /// The way between two logistic points, worked out on demand: its tiles, the cost of each
    /// step and its whole cost. Listeners hear when it is worked out again, when fog clears from
    /// its tiles, and when it is destroyed.
    /// </summary>
    public class PCLogisticPath : ScriptableObject
    {
        private PCPathFinding PathFinding;
        private PCLogisticPoint Source;
        private PCLogisticPoint Destination;
        private PCPathFindingData Data;
        private Action<PCLogisticPath> RecalculatingListeners;
        private Action TileVisibilityListeners;

        public event Action<PCLogisticPath> Calculated;
        public event Action<PCLogisticPath> EventPathDestroyed;

        public static PCLogisticPath Create(PCPathFinding pathFinding, PCLogisticPoint source, PCLogisticPoint destination)
        {
            var path = CreateInstance<PCLogisticPath>();
            path.PathFinding = pathFinding;
            path.Source = source;
            path.Destination = destination;
            path.name = $"Path {source?.name} -> {destination?.name}";
            return path;
        }

        public bool ExistPathFindingData => Data;

        public PCPathFindingData GetPathFindingData => Data;

        public PCLogisticPoint GetSource() => Source;

        public PCLogisticPoint GetDestination() => Destination;

        public PCStructureInstance GetSourceStructureInstance() => Source ? Source.StructureInstance : null;

        public PCStructureInstance GetDestinationStructureInstance() => Destination ? Destination.StructureInstance : null;

        /// <summary>
        /// What walking the path costs, in logistic points; 0 before it is worked out or when
        /// there is no way.
        /// </summary>
        public int GetLogisticValue() => Data ? Mathf.CeilToInt(Data.PathValue) : 0;

        public List<PCTerrainGridTile> GetPathGridTiles() => Data ? Data.Tiles.ToList() : new List<PCTerrainGridTile>();

        public List<float> GetPathCosts() => Data ? Data.Costs.ToList() : new List<float>();

        /// <summary>
        /// Works the path out (again with <paramref name="force"/>, else only when it wasn't), then
        /// calls back.
        /// </summary>
        public void Calculate(Action<PCLogisticPath> onCalculated, bool force)
        {
            if (Data && !force)
            {
                onCalculated?.Invoke(this);
                return;
            }
            if (Data)
            {
                RecalculatingListeners?.Invoke(this);
                Destroy(Data);
            }
            Data = PathFinding && Source && Destination ? PathFinding.FindLogisticPath(Source.Tile, Destination.Tile) : null;
            Calculated?.Invoke(this);
            onCalculated?.Invoke(this);
        }

        public void NotifyOnRecalculating(Action<PCLogisticPath> listener) => RecalculatingListeners += listener;

        public void UnnotifyOnRecalculating(Action<PCLogisticPath> listener) => RecalculatingListeners -= listener;

        public void NotifyOnTileVisibilityChange(Action listener)
        {
            if (TileVisibilityListeners == null)
            {
                PCTerrainGridFogOfWarController.EventTilesRevealed += OnTilesRevealed;
            }
            TileVisibilityListeners += listener;
        }

        public void UnnotifyOnTileVisibilityChange(Action listener)
        {
            TileVisibilityListeners -= listener;
            if (TileVisibilityListeners == null)
            {
                PCTerrainGridFogOfWarController.EventTilesRevealed -= OnTilesRevealed;
            }
        }

        private void OnTilesRevealed(HashSet<PCTerrainGridTile> tiles)
        {
            if (Data && Data.Tiles.Any(tiles.Contains))
            {
                TileVisibilityListeners?.Invoke();
            }
        }

        /// <summary>
        /// Ends the path; its listeners hear of it.
        /// </summary>
        public void Dispose()
        {
            PCTerrainGridFogOfWarController.EventTilesRevealed -= OnTilesRevealed;
            EventPathDestroyed?.Invoke(this);
            if (Data)
            {
                Destroy(Data);
            }
            Destroy(this);
        }
    }
}
