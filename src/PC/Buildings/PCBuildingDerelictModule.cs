using System;
using VM;

namespace PC.Buildings
{
    /// <summary>
    /// A part of a derelict building: suspicious until approached, then scavenged for what it
    /// holds; a point of interest may hide in it.
    /// </summary>
    public class PCBuildingDerelictModule : VMSerializableScriptableObject
    {
        public enum State
        {
            Suspicious,
            Approached,
            Scavenging,
            Scavenged
        }

        public State CurrentState { get; private set; }
        public PCStructureInstance RelatedStructureInstance { get; private set; }
        public PCResourceSet EncounterResourceSet { get; private set; }
        public PCPointOfInterestInstance PointOfInterestInstance { get; set; }

        /// <summary>
        /// The game event approaching it can raise again and again, if any.
        /// </summary>
        public string GetRepeatableEvent { get; set; }

        /// <summary>
        /// Which nameless citizen's portrait the encounter shows.
        /// </summary>
        public int NoNameCitizenIndex { get; private set; }

        public event Action<PCBuildingDerelictModule> EventNonSerializedStateChanged;

        public static PCBuildingDerelictModule Create(PCStructureInstance structure, PCResourceSet encounterResources, int noNameCitizenIndex)
        {
            var module = CreateInstance<PCBuildingDerelictModule>();
            module.name = "DerelictModule";
            module.RelatedStructureInstance = structure;
            module.EncounterResourceSet = encounterResources;
            module.NoNameCitizenIndex = noNameCitizenIndex;
            return module;
        }

        public bool IsStateReached(State state) => CurrentState >= state;

        public void SetState(State state)
        {
            if (CurrentState == state)
            {
                return;
            }
            CurrentState = state;
            EventNonSerializedStateChanged?.Invoke(this);
        }
    }
}
