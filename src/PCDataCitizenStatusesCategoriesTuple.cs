using System;

/// <summary>
/// The data of a status category: its id, texts and how it shows in the needs views.
/// </summary>
[Serializable]
public class PCDataCitizenStatusesCategoriesTuple
{
    /// <summary>
    /// Current: what a citizen suffers now; Other: other conditions; Need: a need not met.
    /// </summary>
    public enum EType
    {
        Current,
        Other,
        Need
    }

    public string ID;
    public string NameKey;
    public string DescriptionKey;
    public string DemandDescripionKey;
    public EType Type;
    public bool ShowBillboardOnBuildings;

    /// <summary>
    /// Whether the statuses of this category are listed in a building's tooltip.
    /// </summary>
    public bool ShowsOnBuildingTooltip;
}
