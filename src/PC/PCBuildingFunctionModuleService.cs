namespace PC
{
    /// <summary>
    /// The service a building gives within its range.
    /// </summary>
    public class PCBuildingFunctionModuleService : PCBuildingFunctionModuleAbstract
    {
        public PCBuildingService GetService() => RootFunction.Function.GetService();
    }
}
