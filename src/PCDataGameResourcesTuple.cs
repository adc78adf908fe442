using System;

/// <summary>
/// The data of a resource: its id, name and tooltip, the amount the game starts with and the
/// storages' limit, where it sorts, whether it is people, and how its use is predicted.
/// </summary>
[Serializable]
public class PCDataGameResourcesTuple
{
    public enum EPredictionMethod
    {
        Standard,
        SicknessRisk
    }

    public string ID;
    public string Name;
    public string TooltipText;

    /// <summary>
    /// The need activity whose fulfillment uses this resource (food for eating...).
    /// </summary>
    public string PredictionActivity;

    public EPredictionMethod PredictionMethod;

    /// <summary>
    /// What the places it is kept in are called (storages, wells...).
    /// </summary>
    public string AccessPointCategory = "Storages";

    public int StartingAmount;

    /// <summary>
    /// The amount storages hold at most; 0: no limit.
    /// </summary>
    public int Limit;

    /// <summary>
    /// Where it comes in lists of resources.
    /// </summary>
    public int SortIndex;

    /// <summary>
    /// Whether the resource is people (who join when found).
    /// </summary>
    public bool IsHuman;
}
