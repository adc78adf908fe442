using System.Collections.Generic;
using System.Linq;
using PC.Citizens;
using VM;

namespace PC
{
    /// <summary>
    /// A function at work in a building instance (its production, storage, shelter...): the
    /// archetype's function it runs, its modules and workforces; works each tick while active.
    /// </summary>
    public class PCBuildingFunctionAbstract : VMSerializableScriptableObject
    {
        public PCBuildingFunction Function { get; private set; }
        public PCBuildingInstance BuildingInstance { get; private set; }
        public List<PCBuildingFunctionModuleAbstract> Modules { get; } = new List<PCBuildingFunctionModuleAbstract>();
        public List<PCCitizenWorkforce> Workforces { get; } = new List<PCCitizenWorkforce>();

        /// <summary>
        /// Whether it is the building's active function.
        /// </summary>
        public bool IsActive { get; private set; }

        /// <summary>
        /// The service the building needs from others around it.
        /// </summary>
        public PCBuildingService NeededService => BuildingInstance.Building.GetServiceNeeded();

        /// <summary>
        /// The function instance of the archetype's function: one of the kind its type asks for.
        /// </summary>
        public static PCBuildingFunctionAbstract Create(PCBuildingInstance buildingInstance, PCBuildingFunction function)
        {
            PCBuildingFunctionAbstract instance;
            switch (function.Type)
            {
                case PCDataBuildingsModesTuple.EFunctionType.Extractor:
                case PCDataBuildingsModesTuple.EFunctionType.WaterPump:
                    instance = CreateInstance<PCBuildingFunctionRangeResourceProduction>();
                    break;
                case PCDataBuildingsModesTuple.EFunctionType.Production:
                case PCDataBuildingsModesTuple.EFunctionType.ResourceProduction:
                    instance = CreateInstance<PCBuildingFunctionResourceProduction>();
                    break;
                case PCDataBuildingsModesTuple.EFunctionType.ResourceCollect:
                    instance = CreateInstance<PCBuildingFunctionResourceGathering>();
                    break;
                case PCDataBuildingsModesTuple.EFunctionType.Warehouse:
                    instance = CreateInstance<PCBuildingFunctionResourceWarehouse>();
                    break;
                case PCDataBuildingsModesTuple.EFunctionType.Scavenging:
                    instance = CreateInstance<PCBuildingFunctionScavengerCamp>();
                    break;
                case PCDataBuildingsModesTuple.EFunctionType.ScavengeResourceTable:
                    instance = CreateInstance<PCBuildingFunctionScavenge>();
                    break;
                case PCDataBuildingsModesTuple.EFunctionType.Shelter:
                    instance = CreateInstance<PCBuildingFunctionCitizenShelter>();
                    break;
                case PCDataBuildingsModesTuple.EFunctionType.Shack:
                    instance = CreateInstance<PCBuildingFunctionCitizenShack>();
                    break;
                case PCDataBuildingsModesTuple.EFunctionType.Immigration:
                    instance = CreateInstance<PCBuildingFunctionCitizenImmigration>();
                    break;
                case PCDataBuildingsModesTuple.EFunctionType.hasStorage:
                    instance = CreateInstance<PCBuildingFunctionAccessPoint>();
                    break;
                case PCDataBuildingsModesTuple.EFunctionType.Expedition:
                    instance = CreateInstance<PCBuildingFunctionExpedition>();
                    break;
                default:
                    instance = CreateInstance<PCBuildingFunctionWithWorkforces>();
                    break;
            }
            instance.name = function.name;
            instance.Function = function;
            instance.BuildingInstance = buildingInstance;
            instance.Setup();
            return instance;
        }

        /// <summary>
        /// Makes the modules and workforces of the kind of function.
        /// </summary>
        protected virtual void Setup()
        {
        }

        protected T AddModule<T>() where T : PCBuildingFunctionModuleAbstract
        {
            var module = CreateInstance<T>();
            module.name = typeof(T).Name;
            module.SetRootFunction(this);
            Modules.Add(module);
            return module;
        }

        public void SetActive(bool active) => IsActive = active;

        /// <summary>
        /// A tick of work while the function is active.
        /// </summary>
        public virtual void OnTick()
        {
            foreach (var module in Modules.ToList())
            {
                module.OnTick();
            }
        }
    }
}
