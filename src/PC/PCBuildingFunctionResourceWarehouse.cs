namespace PC
{
    /// <summary>
    /// A storage: its keepers take transport requests within the warehouse range.
    /// </summary>
    public class PCBuildingFunctionResourceWarehouse : PCBuildingFunctionWithWorkforces, IPCBuildingFunctionModuleRequestHandlerProvider
    {
        public PCBuildingFunctionModuleRequestHandler RequestHandler { get; private set; }

        protected override void Setup()
        {
            base.Setup();
            RequestHandler = AddModule<PCBuildingFunctionModuleRequestHandler>();
            RequestHandler.Initialize(Workforce, Function.Resources);
        }
    }
}
