namespace PC.TerrainGrid
{
    /// <summary>
    /// A tile definition as used at run time: on a tile of the grid or in a group of tiles an
    /// archetype can stand on.
    /// </summary>
    public class PCTileDefinitionInstance
    {
        public PCTileDefinitionAsset Asset { get; }

        public PCTileDefinitionInstance(PCTileDefinitionAsset asset)
        {
            Asset = asset;
        }
    }
}
