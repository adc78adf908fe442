/*
 * Groups what occupies a terrain tile: two structure slots made for the tile, one for the
 * structure and one for a platform under it, plus an optional decoration. Queries answer from the
 * main structure when there is one and otherwise give neutral values: null coords and centre tile,
 * rotation 0 and a 1 by 1 footprint.
 */
using PC.WorldView;

namespace PC.TerrainGrid
{
    /// <summary>
    /// What stands on a tile: the structure occupying it, the platform under it and a decoration.
    /// </summary>
    public class PCTerrainGridTileContent
    {
        public PCTerrainGridTileContent(PCTerrainGridTile tile)
        {
            // Both slots are created here and never replaced, so neither property is ever null.
            TileStructure = new PCTerrainGridTile.TileStructureData(tile);
            TilePlatformStructure = new PCTerrainGridTile.TileStructureData(tile);
        }

        public PCTerrainGridTile.TileStructureData TileStructure { get; }
        public PCTerrainGridTile.TileStructureData TilePlatformStructure { get; }
        public IVisibleDecoration VisibleDecoration { get; set; }

        /// <summary>
        /// Only the main slot counts as a structure; the resource, archetype and footprint queries
        /// below ignore the platform slot.
        /// </summary>
        public bool IsStructure => TileStructure.IsSomething(false);

        public PCStructureInstance GetStructure() => TileStructure.Structure;

        public bool IsSomeStructure() => IsStructure || IsSomePlatformStructure();

        public bool IsSomePlatformStructure() => TilePlatformStructure.IsSomething(false);

        public bool IsSomeContent() => IsSomeStructure() || VisibleDecoration != null;

        /// <summary>
        /// True only when the main structure is a resource deposit building.
        /// </summary>
        public bool IsSomeResource() => IsStructure && GetStructure().IsResourceDepositBuilding();

        /// <summary>
        /// The resource deposit standing on the tile, or null.
        /// </summary>
        public PCResourceDepositInstance GetResource() => IsSomeResource() ? GetStructure().GetResourceDepositInstance() : null;

        /// <summary>
        /// The archetype of what stands on the tile: the structure's, else the decoration's.
        /// </summary>
        public IVisibleArchetype GetContentVisibleArchetype()
        {
            if (IsStructure)
            {
                // A structure whose buildable archetype is not an IVisibleArchetype yields null,
                // and the decoration is then not consulted.
                return GetStructure().GetBuildableArchetype() as IVisibleArchetype;
            }
            return VisibleDecoration as IVisibleArchetype;
        }

        public PCWorldObjectGridCoords GetContentGridCoords() => IsStructure ? GetStructure().GridCoords : null;

        public PCTerrainGridTile GetContentCenterTile() => IsStructure ? GetStructure().CenterTile : null;

        public int GetContentRotationIndex() => IsStructure ? GetStructure().RotationIndex : 0;

        public bool ShouldSwapSlotSizeBecauseOfContentRotation() => IsStructure && GetStructure().ShouldSwapSlotSizeBecauseOfRotation();

        public int GetContentSlotsXInWorld() => IsStructure ? GetStructure().GetSlotsXInWorld() : 1;

        public int GetContentSlotsYInWorld() => IsStructure ? GetStructure().GetSlotsYInWorld() : 1;
    }
}
