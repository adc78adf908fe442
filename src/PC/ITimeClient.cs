namespace PC
{
    /// <summary>
    /// Called by the time manager every given number of game ticks.
    /// </summary>
    public interface ITimeClient
    {
        void OnTick(int tickFrequency);
    }
}
