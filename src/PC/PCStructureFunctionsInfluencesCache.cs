/*
 * Keeps the list of service modules reaching a structure, without duplicates, and raises the
 * registered or unregistered event only when that list actually changes. The in-range check asks
 * whether any listed module gives the requested service.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PC
{
    /// <summary>
    /// The services reaching a structure and the buildings giving them; raises events as they
    /// come into range and leave it.
    /// </summary>
    public class PCStructureFunctionsInfluencesCache
    {
        private readonly List<PCBuildingFunctionModuleService> Services = new List<PCBuildingFunctionModuleService>();

        public event Action<PCBuildingFunctionModuleService> OnRegisteredServiceEvent;
        public event Action<PCBuildingFunctionModuleService> OnUnregisteredServiceEvent;

        /// <summary>
        /// A service that tests false gives false without searching; otherwise any listed module
        /// whose GetService() matches counts.
        /// </summary>
        public bool IsInRangeOfService(PCBuildingService service) => service && Services.Any(s => s.GetService() == service);

        public void RegisterService(PCBuildingFunctionModuleService service)
        {
            // A second registration of the same module is ignored, so its event fires once until
            // it is unregistered.
            if (!Services.Contains(service))
            {
                Services.Add(service);
                OnRegisteredServiceEvent?.Invoke(service);
            }
        }

        public void UnregisterService(PCBuildingFunctionModuleService service)
        {
            // Remove is false for a module never listed, so no event is raised then.
            if (Services.Remove(service))
            {
                OnUnregisteredServiceEvent?.Invoke(service);
            }
        }
    }
}
