namespace PC
{
    /// <summary>
    /// A radio station: its operators search for groups that may join the settlement.
    /// </summary>
    public class PCBuildingFunctionCitizenImmigration : PCBuildingFunctionWithWorkforces, IPCBuildingFunctionModuleImmigrationHandlerProvider
    {
        public PCBuildingFunctionModuleImmigrationHandler ImmigrationHandler { get; private set; }

        protected override void Setup()
        {
            base.Setup();
            ImmigrationHandler = AddModule<PCBuildingFunctionModuleImmigrationHandler>();
            ImmigrationHandler.Initialize(Workforce, Function.GetProductionPoints());
        }

        public PCBuildingFunctionModuleImmigrationHandler GetImmigrationHandlerModule() => ImmigrationHandler;
    }
}
