namespace PC
{
    /// <summary>
    /// The kind of a structure or of what is being placed.
    /// </summary>
    public enum EStructureType
    {
        NONE,
        NotAStructure,
        Structure,
        Building,
        Storage,
        Deposit,
        DepositSite,
        StaticSite,
        Heap,
        Decoration,
        Road,
        Bridge,
        Connector,
        Connecting,
        Logistics,
        PreConstruction,
        PreDeconstruction,
        spaceship,
        repairCompanion,
        logisticHubContainer
    }
}
