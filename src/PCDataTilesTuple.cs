using System;

/// <summary>
/// The data of a tile definition: id, name, what kind of ground it is and the height the ground
/// has on it.
/// </summary>
[Serializable]
public class PCDataTilesTuple
{
    /// <summary>
    /// Kinds of tiles; a flag set, so that a search can ask for several kinds at once.
    /// </summary>
    [Flags]
    public enum EType
    {
        Intensity = 1,
        TilingMap = 2,
        Water = 4,
        EnclosedWaterTile = 8,
        Road = 16,
        Bridge = 32
    }

    public string ID;
    public string NameKey;
    public EType Type = EType.Intensity;

    /// <summary>
    /// Height of the ground on tiles of this kind, in world units.
    /// </summary>
    public float Height;

    /// <summary>
    /// What walking over a tile of this kind costs a carrier, in logistic points.
    /// </summary>
    public int LogisticValue = 1;
}
