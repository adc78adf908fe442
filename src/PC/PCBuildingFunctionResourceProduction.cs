/*
 * Turns workforce effort into resources. Setup adds a production module and a submodule, the
 * submodule adds up the workforce's production points toward a cycle, and each finished cycle
 * calls the module's Produce.
 */
using System;

namespace PC
{
    /// <summary>
    /// A function producing resources in cycles: its workers' points fill a cycle, whose end
    /// puts its products on the building's heaps.
    /// </summary>
    public class PCBuildingFunctionResourceProduction : PCBuildingFunctionWithWorkforces, IProductionClient, IPCBuildingFunctionModuleProductionProvider
    {
        private PCBuildingFunctionModuleResourceProduction ResourceProductionModule;
        private PCBuildingFunctionModuleProductionSubmodule ProductionSubmodule;

        protected override void Setup()
        {
            base.Setup();
            ResourceProductionModule = AddModule<PCBuildingFunctionModuleResourceProduction>();
            // The production module is added first because the submodule is initialized with it.
            // The points getter reads Workforce on every call, so it gives 0 while there is none.
            ProductionSubmodule = AddModule<PCBuildingFunctionModuleProductionSubmodule>();
            ProductionSubmodule.Initialize(Function.GetProductionPoints(), ResourceProductionModule, () => Workforce ? Workforce.GetCalculatedProductionPoints() : 0);
            ProductionSubmodule.EventFinishedProductionCycle += ResourceProductionModule.Produce;
        }

        public PCBuildingFunctionModuleResourceProduction GetResourceProductionModule() => ResourceProductionModule;

        public PCBuildingFunctionModuleProductionSubmodule GetProductionSubmodule() => ProductionSubmodule;

        public PCProductionCycle GetProductionCycle() => ProductionSubmodule.ProductionCycle;
    }
}
