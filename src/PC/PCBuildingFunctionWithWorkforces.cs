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
                Workforce = PCCitizenWorkforce.Create(citizenManager, BuildingInstance, this, false, slots);
                Workforces.Add(Workforce);
            }
        }
    }
}
