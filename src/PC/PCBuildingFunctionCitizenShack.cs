/*
 * Gives the building function a citizens holder sized by the function's capacity, set up with the
 * flag false, while the shelter passes true.
 */
namespace PC
{
    /// <summary>
    /// A shack: a home for a few citizens.
    /// </summary>
    public class PCBuildingFunctionCitizenShack : PCBuildingFunctionAbstract, IPCBuildingFunctionModuleCitizensHolderProvider
    {
        public PCBuildingFunctionModuleCitizensHolder CitizensHolderModule { get; private set; }

        protected override void Setup()
        {
            base.Setup();
            CitizensHolderModule = AddModule<PCBuildingFunctionModuleCitizensHolder>();
            CitizensHolderModule.Initialize(Function.Capacity, false);
        }
    }
}
