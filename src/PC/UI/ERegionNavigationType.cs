/*
 * Four kinds of move between regions; FirstViewOpened, being zero, is the default.
 */
namespace PC.UI
{
    public enum ERegionNavigationType
    {
        FirstViewOpened,
        WithinTheSameView,
        MoveToNextView,
        BackToPreviousView
    }
}
