using System;
using PC.TerrainGrid;
using UnityEngine;

namespace PC.WorldView
{
    /// <summary>
    /// Picks the variant of a modular piece (a road, a platform) from its neighbours on the
    /// grid: the variant of the mask of sides that have one, turned along them.
    /// </summary>
    public class PrefabModificatorComponent : MonoBehaviour
    {
        private static readonly Vector2Int[] Sides = { new Vector2Int(0, 1), new Vector2Int(1, 0), new Vector2Int(0, -1), new Vector2Int(-1, 0) };

        /// <summary>
        /// The variant shown for each mask of connected sides (north 1, east 2, south 4, west 8).
        /// </summary>
        public GameObject[] VariantsByNeighborMask = new GameObject[16];

        public bool IsPlatformPrefab;

        public int NeighborMask { get; private set; } = -1;
        public int RotationIndex { get; private set; }
        public NeighborVariantInfo[] Neighbors { get; } = new NeighborVariantInfo[4];
        public int PositionChangedAtFrame { get; private set; } = -1;

        public void OnPositionChanged() => PositionChangedAtFrame = Time.frameCount;

        /// <summary>
        /// Asks each side's neighbour, shows the variant of the sides that have one and turns
        /// along them; true when the variant changed.
        /// </summary>
        public bool TryUpdatePrefabModificator(PCTerrainGridController grid, Vector3 position, out int rotationIndex, bool updateRotation,
            Func<int, int, RuntimeNieghborData, NeighborVariantInfo> getNeighbor, Action onChanged, Action<int> onRotationChanged,
            bool updateVisual, bool forceRefresh, int length)
        {
            int mask = 0;
            for (int i = 0; i < Sides.Length; i++)
            {
                var data = new RuntimeNieghborData { Tile = grid ? grid.GetTileAtPos(position) : null, Position = position };
                var info = getNeighbor != null ? getNeighbor(Sides[i].x, Sides[i].y, data) : null;
                Neighbors[i] = info;
                if (info != null && info.Exist)
                {
                    mask |= 1 << i;
                }
            }
            bool eastWest = (mask & 0b1010) != 0 && (mask & 0b0101) == 0;
            int newRotation = updateRotation ? (eastWest ? 1 : 0) : RotationIndex;
            bool changed = forceRefresh || mask != NeighborMask || newRotation != RotationIndex;
            if (newRotation != RotationIndex)
            {
                RotationIndex = newRotation;
                onRotationChanged?.Invoke(newRotation);
            }
            rotationIndex = RotationIndex;
            if (!changed)
            {
                return false;
            }
            NeighborMask = mask;
            if (updateVisual)
            {
                for (int i = 0; i < VariantsByNeighborMask.Length; i++)
                {
                    if (VariantsByNeighborMask[i])
                    {
                        VariantsByNeighborMask[i].SetActive(i == mask);
                    }
                }
            }
            onChanged?.Invoke();
            return true;
        }
    }
}
