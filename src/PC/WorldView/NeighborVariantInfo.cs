using PC.TerrainGrid;

namespace PC.WorldView
{
    /// <summary>
    /// What a neighbour of a modular prefab's piece is, and whether there is one.
    /// </summary>
    public class NeighborVariantInfo
    {
        public bool Exist;
        public ENeighborVariantType Type;
        public PCTerrainGridTile Tile;

        public NeighborVariantInfo(bool exist, ENeighborVariantType type, PCTerrainGridTile tile)
        {
            Exist = exist;
            Type = type;
            Tile = tile;
        }
    }
}
