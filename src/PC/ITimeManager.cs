namespace PC
{
    /// <summary>
    /// Game time: ticks, the game time of the frame, and the clients called on ticks.
    /// </summary>
    public interface ITimeManager
    {
        int GameCurrentTick { get; }

        /// <summary>
        /// Game time that passed in the current frame: the frame's time at the current speed, 0 when paused.
        /// </summary>
        float TickDeltaTime { get; }

        bool GetTimePaused { get; }

        bool WasTickAtCurrentFrame { get; }

        float GetCurrentTime();

        void RegisterClient(ITimeClient client, int tickFrequency);

        void UnregisterClient(ITimeClient client);
    }
}
