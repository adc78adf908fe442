/*
 * Names three navigation modes; None, being zero, is the default value.
 */
namespace PC.UI
{
    public enum ENavigationMode
    {
        None,
        Automatic,
        Explicit
    }
}
