using PC.Logistics;
using VM;

namespace PC
{
    /// <summary>
    /// The resources a structure gives out and takes in (its heaps and supplies), which the
    /// transport requests from and to it are about.
    /// </summary>
    public class PCResourceStructureInstanceManager : PCLogisticRequestProvider
    {
        public PCStructureInstance StructureInstance { get; private set; }

        public static PCResourceStructureInstanceManager Create(PCStructureInstance structure)
        {
            var manager = CreateInstance<PCResourceStructureInstanceManager>();
            manager.StructureInstance = structure;
            manager.Initialize(structure.LogisticPoint, ERequestConstrain.Global);
            return manager;
        }

        public PCResourceHeapManager HeapManager => StructureInstance && StructureInstance.BuildingInstance ? StructureInstance.BuildingInstance.HeapManager : null;

        public PCResourceSupplyManager SupplyManager => StructureInstance ? StructureInstance.GetSupplyManager() : null;
    }
}
