using System;

namespace VM.Pathfinding
{
    /// <summary>
    /// What a path search checks on each tile it passes.
    /// </summary>
    [Flags]
    public enum EPathCheckType
    {
        /// <summary>
        /// The tile must not be blocked by an obstacle.
        /// </summary>
        TileObstacleCheck = 1,

        /// <summary>
        /// The tile's ground must be walkable.
        /// </summary>
        TileGroundCheck = 2,

        /// <summary>
        /// The tile must not hold a wall.
        /// </summary>
        TileWallCheck = 4,

        Default = TileObstacleCheck | TileGroundCheck | TileWallCheck,
        DefaultIgnoreGroundAndWallInTile = TileObstacleCheck
    }
}
