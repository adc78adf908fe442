using System;

namespace PC
{
    /// <summary>
    /// The run of ticks the time bar shows: which milestone the game is in and how far into it.
    /// </summary>
    [Serializable]
    public class PCTimeMilestone
    {
        public int TicksPerMilestone;
        public int Milestone;
        public int Progress;

        public int GetTicksPerMilestone() => TicksPerMilestone;
    }
}
