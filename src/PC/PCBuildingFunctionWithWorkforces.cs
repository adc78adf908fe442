using System.Linq;
using PC.Citizens;

namespace PC
{
    /// <summary>
    /// A function worked by a workforce of its own: the workers' places of its archetype's
    /// function, and the range it reaches when it has one (all of it while its workers work).
    /// </summary>
    public class PCBuildingFunctionWithWorkforces : PCBuildingFunctionAbstract, IRangeClient
    {
        private PCBuildingRange BuildingRange;

        public PCCitizenWorkforce Workforce { get; private set; }

        public PCBuildingRange GetBuildingRange()
        {
            var structure = BuildingInstance.GetStructureInstance();
            if (!Function.HasRange || !structure)
            {
                return null;
            }
            if (!BuildingRange)
            {
                int range = BuildingInstance.GetRangeByFunction(Function);
                BuildingRange = PCBuildingRange.Create(structure, BuildingInstance.Building.Manager, BuildingInstance.GetServiceActiveRangeValue(Function.ServiceId), range);
            }
            return BuildingRange;
        }

        public override void OnTick()
        {
            base.OnTick();
            if (BuildingRange)
            {
                BuildingRange.SetActiveRadius(BuildingInstance.GetServiceActiveRangeValue(Function.ServiceId));
            }
            if (Function.Type == PCDataBuildingsModesTuple.EFunctionType.Service)
            {
                UpdateVisitors();
            }
        }

        /// <summary>
        /// In the day's free phase the citizens of the service's district come to use its places,
        /// a tick on their way, as long as places are free and they use none elsewhere; when the
        /// phase ends they leave.
        /// </summary>
        private void UpdateVisitors()
        {
            var usageSlots = BuildingInstance.GetUsageSlots();
            var citizenManager = BuildingInstance.Building.Manager.CitizenManager;
            var schedule = citizenManager.ScheduleManager;
            if (schedule.IsWorkPhase() || schedule.Phase == schedule.RestPhaseName)
            {
                usageSlots.ActiveUsers.Concat(usageSlots.IncomingUsers).ToList().ForEach(usageSlots.RemoveUser);
                return;
            }
            usageSlots.IncomingUsers.ToList().ForEach(usageSlots.SetUserActive);
            var district = BuildingInstance.ClusterInfo.Cluster;
            var places = BuildingInstance.Building.Manager.GetState().CreatedStructures.BuildingInstances.Select(b => b.GetUsageSlots()).ToList();
            foreach (var citizen in district ? district.ClusterCitizenManager.Citizens.ToList() : Enumerable.Empty<PCCitizen>())
            {
                if (citizen.IsAlive() && !Workforces.Contains(citizen.Workplace) && !places.Any(p => p.ContainsActiveUser(citizen) || p.ContainsIncomingUser(citizen))
                    && usageSlots.AddIncomingUser(citizen))
                {
                    citizenManager.GetState().RaiseCitizenVisitStarted(usageSlots, citizen);
                }
            }
        }

        protected override void Setup()
        {
            base.Setup();
            var citizenManager = BuildingInstance.Building.Manager.CitizenManager;
            if (citizenManager && Function.GetWorkforceSlots() > 0)
            {
                var slots = new System.Collections.Generic.List<(PCCitizenSkillAsset, int)>();
                int skilled = 0;
                foreach (var pair in Function.RelatedBuildingMode.ProductionSlotsBySkills)
                {
                    slots.Add((pair.Key.Asset, pair.Value));
                    skilled += pair.Value;
                }
                slots.Add((null, Function.GetWorkforceSlots() - skilled));
                Workforce = PCCitizenWorkforce.Create(citizenManager, BuildingInstance, this, Function.Type == PCDataBuildingsModesTuple.EFunctionType.Service, slots);
                Workforces.Add(Workforce);
            }
        }
    }
}
