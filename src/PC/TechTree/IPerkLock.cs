namespace PC.TechTree
{
    /// <summary>
    /// Content that stays unavailable until the tech tree perk it needs is unlocked.
    /// </summary>
    public interface IPerkLock
    {
        bool IsPerkLocked();
    }
}
