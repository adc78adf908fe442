namespace PC
{
    /// <summary>
    /// A scavenger camp: its scavengers take the requests of scavenging around it.
    /// </summary>
    public class PCBuildingFunctionScavengerCamp : PCBuildingFunctionWithWorkforces, IPCBuildingFunctionModuleRequestHandlerProvider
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
