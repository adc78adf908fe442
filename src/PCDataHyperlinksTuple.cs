/// <summary>
/// Where a hyperlink leads: the window (destination) and the place inside it (child destination).
/// </summary>
public class PCDataHyperlinksTuple
{
    public enum EDestination
    {
        PC_TechTreeView,
        PC_LawTreeView,
        PC_BuildingMenuView,
        PC_StorageTaskView,
        PC_TribeView,
        TribeTable,
        CitizenNeed,
        Task = PC_StorageTaskView,
        Law = PC_LawTreeView,
        ActionPanel = PC_BuildingMenuView
    }

    public enum EChildDestination
    {
        Self,
        Category,
        Index,
        PC_Perk,
        PC_Tribe,
        PC_TribeIndex
    }
}
