using System;

namespace PC.Buildings
{
    /// <summary>
    /// The derelict module the player is meeting now, if any; raises an event when it changes.
    /// </summary>
    public class PCDerelictEncounterManager
    {
        public PCBuildingDerelictModule CurrentModule { get; private set; }

        public event Action<PCBuildingDerelictModule> EventEncounterChanged;

        public void SetEncounter(PCBuildingDerelictModule module)
        {
            CurrentModule = module;
            if (module)
            {
                module.SetState(PCBuildingDerelictModule.State.Approached);
            }
            EventEncounterChanged?.Invoke(module);
        }
    }
}
