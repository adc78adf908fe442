namespace VM
{
    /// <summary>
    /// What a tooltip tells about, so that one kind of shown tooltip can be closed without closing
    /// the others.
    /// </summary>
    public enum ETooltipType
    {
        Simple,
        TerrainAndResources,
        BELIEF_BUILDING_TOOLTIP
    }
}
