namespace PC.ViewModels
{
    /// <summary>
    /// Which content the tribes window shows.
    /// </summary>
    public enum WindowState
    {
        TRIBE_INFO,
        RELATIONS,
        LEADERCHANGE
    }
}
