/*
 * Five view kinds with implicit values zero to four; Default is zero.
 */
namespace PC.UI
{
    public enum EViewType
    {
        Default,
        DepositGroup,
        BuildingPriority,
        NeedsFilter,
        Clusters,
    }
}
