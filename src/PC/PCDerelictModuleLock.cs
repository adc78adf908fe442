using PC.TechTree;

namespace PC
{
    /// <summary>
    /// What keeps a derelict building module from being taken apart: a perk not yet unlocked.
    /// </summary>
    public class PCDerelictModuleLock
    {
        public PCTechTreePerk RequiredPerk { get; }

        public bool IsLocked => RequiredPerk && RequiredPerk.IsLocked();

        public PCDerelictModuleLock(PCTechTreePerk requiredPerk)
        {
            RequiredPerk = requiredPerk;
        }
    }
}
