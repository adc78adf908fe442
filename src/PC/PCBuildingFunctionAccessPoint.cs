namespace PC
{
    /// <summary>
    /// A point where carriers drop resources into the building's depot.
    /// </summary>
    public class PCBuildingFunctionAccessPoint : PCBuildingFunctionWithWorkforces
    {
        private PCBuildingFunctionModuleRequestHandler ResourceDepotModule;

        protected override void Setup()
        {
            base.Setup();
            ResourceDepotModule = AddModule<PCBuildingFunctionModuleRequestHandler>();
            ResourceDepotModule.Initialize(Workforce, Function.Resources);
        }

        public PCBuildingFunctionModuleRequestHandler GetResourceDepotModule() => ResourceDepotModule;
    }
}
