using System.Collections.Generic;
using System.Linq;
using PC.WorldView;
using UnityEngine;

namespace PC.TerrainGrid
{
    /// <summary>
    /// A square section of the grid in the scene: the tiles whose overlay pixel was set for a
    /// selection or for ranges, the count of overlay changes, its water and the rebuild of its
    /// ground when tile heights change.
    /// </summary>
    public class PCTerrainGridSectionController : MonoBehaviour
    {
        /// <summary>
        /// While set, sections keep the pixels of their tiles when asked to clear them.
        /// </summary>
        public static bool DebugTextureClearLock;

        public Material WaterUnderTerrainMaterial;

        /// <summary>
        /// Where the section's water meets its shores, made with its water.
        /// </summary>
        public Texture2D WaterShorelineTexture { get; private set; }
        public float HeightmapPixelError = 5f;

        private PCTerrainGridController Controller;
        private bool GroundChanged = true;
        private GameObject Water;
        private GameObject Ground;

        public Vector2Int SectionIndex { get; private set; }

        /// <summary>
        /// The tiles whose overlay pixel was set since the section was last cleared.
        /// </summary>
        public HashSet<PCTerrainGridTile> InteractionTexturePixelsForSelection { get; } = new HashSet<PCTerrainGridTile>();

        /// <summary>
        /// The tiles whose overlay pixel shows a range.
        /// </summary>
        public HashSet<PCTerrainGridTile> InteractionTexturePixelsForRanges { get; } = new HashSet<PCTerrainGridTile>();

        /// <summary>
        /// Set when the selection pixels may be cleared at the next clear.
        /// </summary>
        public bool InteractionTextureForSelectionReadyToClear { get; set; }

        /// <summary>
        /// Set while the range pixels wait to be drawn again.
        /// </summary>
        public bool DoRefreshRangesOnInteractionTexture { get; set; }

        /// <summary>
        /// Counts the changes of the section's overlay texture.
        /// </summary>
        public int InteractionTextureVersion { get; private set; }

        public bool IsInteractionTextureChanging { get; private set; }

        /// <summary>
        /// Counts the rebuilds of the section's ground.
        /// </summary>
        public int GroundVersion { get; private set; }

        public void Initialize(PCTerrainGridController controller, Vector2Int sectionIndex)
        {
            Controller = controller;
            SectionIndex = sectionIndex;
        }

        public PCTerrainGridTile GetTileAtGlobalPos(float x, float z)
        {
            var tile = Controller.GetTileAtPos(new Vector3(x, 0f, z));
            return tile != null && tile.ParentSection == this ? tile : null;
        }

        public void OnInteractionTextureWillBeChanged() => IsInteractionTextureChanging = true;

        public void OnInteractionTextureChanged()
        {
            IsInteractionTextureChanging = false;
            InteractionTextureVersion++;
        }

        /// <summary>
        /// Clears the overlay pixels set for a selection, unless the debug lock holds them.
        /// </summary>
        public void ClearInteractionPixelsForSelection()
        {
            if (DebugTextureClearLock)
            {
                return;
            }
            foreach (var tile in new List<PCTerrainGridTile>(InteractionTexturePixelsForSelection))
            {
                tile.TryClearInteractionPixel();
            }
            InteractionTexturePixelsForSelection.Clear();
            InteractionTextureForSelectionReadyToClear = true;
        }

        /// <summary>
        /// Clears the overlay pixels of the ranges, unless the debug lock holds them.
        /// </summary>
        public void ClearInteractionPixelsForRanges()
        {
            if (DebugTextureClearLock)
            {
                return;
            }
            foreach (var tile in InteractionTexturePixelsForRanges)
            {
                tile.TryClearInteractionPixel();
            }
            InteractionTexturePixelsForRanges.Clear();
        }

        public void MarkGroundChanged() => GroundChanged = true;

        /// <summary>
        /// Rebuilds the ground after tile heights changed; tells whether it did.
        /// </summary>
        public void OnLateUpdate(ref bool doCreateGround)
        {
            if (!GroundChanged)
            {
                return;
            }
            GroundChanged = false;
            GroundVersion++;
            doCreateGround = true;
            CreateGround();
        }

        /// <summary>
        /// Builds the section's ground for the walkers' rays: a box a tile, from its height down to
        /// its lowest neighbour's, so a step between tiles has a face; on the layer that only the
        /// rays asking for it meet, so the pointer and the selection pass through as before.
        /// </summary>
        private void CreateGround()
        {
            if (Ground)
            {
                Destroy(Ground);
            }
            Ground = new GameObject("Ground") { layer = LayerMask.NameToLayer("Ignore Raycast") };
            Ground.transform.SetParent(transform, false);
            for (int x = SectionIndex.x * Controller.SectionSize; x < (SectionIndex.x + 1) * Controller.SectionSize; x++)
            {
                for (int y = SectionIndex.y * Controller.SectionSize; y < (SectionIndex.y + 1) * Controller.SectionSize; y++)
                {
                    if (Controller.GetTile(x, y) is { } tile)
                    {
                        float bottom = tile.GetNeighborTiles((-1, 0), (1, 0), (0, -1), (0, 1)).Where(PCTerrainGridTile.Exist).Select(t => t.GroundHeight).Append(tile.GroundHeight).Min();
                        var box = Ground.AddComponent<BoxCollider>();
                        box.center = new Vector3(tile.GroundCenterPosition.x, (tile.GroundHeight + bottom) / 2f, tile.GroundCenterPosition.z);
                        box.size = new Vector3(Controller.UnitsPerTile, tile.GroundHeight - bottom, Controller.UnitsPerTile);
                    }
                }
            }
        }

        /// <summary>
        /// Creates the water under the section's terrain, once, its surface on the water layer
        /// across the section; returns whether it was created now.
        /// </summary>
        public bool CreateWater()
        {
            if (Water)
            {
                return false;
            }
            Water = new GameObject("Water") { layer = LayerMask.NameToLayer("Water") };
            Water.transform.SetParent(transform, false);
            Water.AddComponent<PCWaterObject>();
            if (Controller)
            {
                float size = Controller.SectionSize * Controller.UnitsPerTile;
                var surface = Water.AddComponent<BoxCollider>();
                surface.size = new Vector3(size, 0f, size);
                surface.center = new Vector3(SectionIndex.x * size + (size - Controller.UnitsPerTile) / 2f,
                    Controller.WaterManager ? Controller.WaterManager.ShallowWaterLevel : 0f, SectionIndex.y * size + (size - Controller.UnitsPerTile) / 2f);
            }
            WaterShorelineTexture = new Texture2D(Controller ? Controller.SectionSize : 1, Controller ? Controller.SectionSize : 1);
            if (!WaterUnderTerrainMaterial && Controller && Controller.WaterManager && Controller.WaterManager.DefaultWaterMaterial)
            {
                WaterUnderTerrainMaterial = new Material(Controller.WaterManager.DefaultWaterMaterial);
            }
            return true;
        }

        public void SetDefaultTerrainHeightmapPixelError(float pixelError) => HeightmapPixelError = pixelError;
    }
}
