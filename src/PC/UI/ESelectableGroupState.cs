/*
 * Three states for a selectable group; Hidden, being zero, is the default.
 */
namespace PC.UI
{
    public enum ESelectableGroupState
    {
        Hidden,
        Active,
        HalfHidden
    }
}
