namespace PC
{
    /// <summary>
    /// What the player can select in the world.
    /// </summary>
    public interface ISelectableVMScriptableObject
    {
    }
}
