namespace PC.WorldView
{
    /// <summary>
    /// What stands next to a piece of a modular prefab (a road, a platform), which picks the
    /// variant of the piece.
    /// </summary>
    public enum ENeighborVariantType
    {
        NoGround,
        Ground,
        SnowEdge,
        Platform,
        PlatformV1,
        NoPlatform,
        EmptyTileUsableForPlatform
    }
}
