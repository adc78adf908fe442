/*
 * Gives the building function a citizens holder sized by the function's capacity with its flag set
 * true. It declares both the plain holder provider interface and the shelter holder provider
 * interface.
 */
using PC.Citizens;

namespace PC
{
    /// <summary>
    /// A shelter: beds for citizens with no home.
    /// </summary>
    public class PCBuildingFunctionCitizenShelter : PCBuildingFunctionAbstract, IPCBuildingFunctionModuleCitizensHolderProvider, IPCBuildingFunctionModuleShelterCitizensHolderProvider
    {
        public PCBuildingFunctionModuleCitizensHolder CitizensHolderModule { get; private set; }

        protected override void Setup()
        {
            base.Setup();
            CitizensHolderModule = AddModule<PCBuildingFunctionModuleCitizensHolder>();
            CitizensHolderModule.Initialize(Function.Capacity, true);
        }
    }
}
