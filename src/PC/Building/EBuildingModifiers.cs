namespace PC.Building
{
    /// <summary>
    /// What traits and perks change on a building.
    /// </summary>
    public enum EBuildingModifiers
    {
        ShelterCapacity,
        WorkforceSlots,
        ProductionPoints,
        Range
    }
}
