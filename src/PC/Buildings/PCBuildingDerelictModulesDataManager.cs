using UnityEngine;

namespace PC.Buildings
{
    /// <summary>
    /// The derelicts' part of the game: the encounter under way.
    /// </summary>
    public class PCBuildingDerelictModulesDataManager : ScriptableObject
    {
        public PCDerelictEncounterManager DerelictEncounterManager { get; } = new PCDerelictEncounterManager();

        /// <summary>
        /// The manager keeps its state itself.
        /// </summary>
        public PCBuildingDerelictModulesDataManager GetState() => this;
    }
}
