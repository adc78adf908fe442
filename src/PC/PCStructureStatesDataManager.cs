using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace PC
{
    /// <summary>
    /// The look of each structure state, read from data/.
    /// </summary>
    public class PCStructureStatesDataManager : ScriptableObject
    {
        public List<PCStructureStateData> States = new List<PCStructureStateData>();

        private PCStructureStateData EmptyStateData;

        /// <summary>
        /// The data of the state; false, with an empty data that shows nothing, when data/ has none.
        /// </summary>
        public bool TryGetStateData(PCStructureStateData.StructureState state, out PCStructureStateData stateData)
        {
            stateData = States.FirstOrDefault(s => s && s.State == state);
            if (stateData)
            {
                return true;
            }
            if (!EmptyStateData)
            {
                EmptyStateData = CreateInstance<PCStructureStateData>();
            }
            stateData = EmptyStateData;
            return false;
        }

        public string TryGetStateName(PCStructureStateData.StructureState state) => TryGetStateData(state, out var data) ? data.Name : state.ToString();
    }
}
