using PC.Logistics;
using VM;

namespace PC
{
    /// <summary>
    /// What a structure holds: a construction, a building, a demolition, a road, a deposit...
    /// It knows its structure and the archetype it stands for.
    /// </summary>
    public class PCStructureContent : VMSerializableScriptableObject
    {
        private PCStructureInstance StructureInstance;
        private IBuildableArchetype Archetype;

        public PCStructureInstance GetStructureInstance() => StructureInstance;

        public void SetStructureInstance(PCStructureInstance structureInstance) => StructureInstance = structureInstance;

        public virtual IBuildableArchetype GetBuildableArchetype() => Archetype;

        public void SetBuildableArchetype(IBuildableArchetype archetype) => Archetype = archetype;

        public bool IsBuilding() => this is PCBuildingInstance;

        public bool WillBeBuilding() => this is PCConstructionCommand;

        public bool WillBeDeconstructed() => this is PCDeconstructionCommand;

        public virtual EStructureType GetStructureType() => Archetype?.GetStructureType() ?? EStructureType.Structure;

        /// <summary>
        /// The tile where carriers and workers come to it: its structure's.
        /// </summary>
        public PCLogisticPoint LogisticPoint => StructureInstance ? StructureInstance.LogisticPoint : null;
    }
}
