/*
 * Holds a placed road archetype within a structure instance and answers the details panel: it
 * gives the road and the structure, and null for building and building instance.
 */
namespace PC.Logistics
{
    /// <summary>
    /// A built piece of road standing in a structure: what the details panel shows of it.
    /// </summary>
    public class PCLogisticRoadInstance : PCStructureContent, IStructureDetailsProvider
    {
        /// <summary>
        /// When no road is given, the name falls back to "Road"; the archetype is still set, so
        /// Road then returns null and IsBridge returns false.
        /// </summary>
        public static PCLogisticRoadInstance Create(PCLogisticRoad road, PCStructureInstance structure)
        {
            var instance = CreateInstance<PCLogisticRoadInstance>();
            instance.name = road ? road.name : "Road";
            instance.SetBuildableArchetype(road);
            instance.SetStructureInstance(structure);
            return instance;
        }

        public PCLogisticRoad Road => GetBuildableArchetype() as PCLogisticRoad;

        public bool IsBridge() => Road && Road.IsBridge();

        public PCBuilding ProvideBuilding => null;

        public PCBuildingInstance ProvideBuildingInstance => null;

        public PCStructureInstance ProvideStructureInstance => GetStructureInstance();

        public PCLogisticRoad ProvideRoad => Road;
    }
}
