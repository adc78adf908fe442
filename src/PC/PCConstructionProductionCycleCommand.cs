using System;
using PC.Citizens;
using PC.Logistics;

namespace PC
{
    /// <summary>
    /// A construction worked in a production cycle: its builders' points each tick bring it to
    /// the points its archetype needs; then the building stands. Raises events as it runs,
    /// progresses and ends.
    /// </summary>
    public class PCConstructionProductionCycleCommand : PCConstructionCommand, IConstructionProductionCycleProvider, IProductionClient,
        IPCConstructionRequestsProvider, IPCDedicatedCitizenWorkforceProvider
    {
        private PCProductionCycle ProductionCycle;

        public PCCitizenWorkforce DedicatedWorkforce { get; private set; }

        /// <summary>
        /// Where the carriers bringing its materials report, given by the logistics manager.
        /// </summary>
        public PCLogisticRequestProvider ConstructionRequestProvider { get; set; }

        public IBuildableArchetype GetConstructionArchetype => GetBuildableArchetype();

        public bool IsUpgradeCommand => ExistitngInstance is PCBuildingInstance;

        public event Action ConstructionRunnedListeners;
        public event Action<IPCConstructionRequestsProvider> EventConstructionRunned;
        public event Action<float> ConstructionProgressUpdatedListeners;
        public event Action<PCConstructionCommand> ConstructionFinishedListeners;
        public event Action<PCConstructionCommand> ConstructionCanceledListeners;
        public event Action<IPCConstructionRequestsProvider> EventConstructionFinished;

        /// <summary>
        /// A construction of the archetype needing the materials; it replaces the existing
        /// content, if any, or packs it when packing.
        /// </summary>
        public static PCConstructionProductionCycleCommand Create(PCBuildingManager buildingManager, IBuildableArchetype archetype, PCResourceSet materials,
            PCStructureContent existingInstance = null, bool packing = false)
        {
            var command = CreateInstance<PCConstructionProductionCycleCommand>();
            command.name = "Construction";
            command.BuildingManager = buildingManager;
            command.SetBuildableArchetype(archetype);
            command.Materials = materials;
            command.ExistitngInstance = existingInstance;
            command.IsPackingProcess = packing;
            int points = archetype is PCBuilding building ? (packing ? building.GetPackingProductionPoints() : building.GetConstructingProductionPoints()) : 1;
            command.ProductionCycle = PCProductionCycle.Create(command, points);
            int slots = archetype is PCBuilding b ? b.GetConstructingWorkforceSlots() : 1;
            if (buildingManager.CitizenManager)
            {
                command.DedicatedWorkforce = PCCitizenWorkforce.Create(buildingManager.CitizenManager, command, null, false, new[] { ((PCCitizenSkillAsset)null, slots) });
            }
            return command;
        }

        public PCProductionCycle GetProductionCycle() => ProductionCycle;

        public PCCitizenWorkforce GetPrimaryWorkforce() => DedicatedWorkforce;

        public override float GetProductionProgress() => Finished ? 1f : ProductionCycle.GetProgress();

        public override bool IsRunning() => base.IsRunning() && ProductionCycle.IsRunning();

        /// <summary>
        /// A tick of work once it has its materials: the builders' points go into the cycle; at its
        /// end the building stands.
        /// </summary>
        public void OnTick()
        {
            if (Canceled || Finished || !TakeMaterials())
            {
                return;
            }
            bool wasRunning = ProductionCycle.IsRunning();
            int points = DedicatedWorkforce ? DedicatedWorkforce.GetCalculatedProductionPoints() : 0;
            bool done = ProductionCycle.AddProductionPoints(points);
            if (!wasRunning && ProductionCycle.IsRunning())
            {
                ConstructionRunnedListeners?.Invoke();
                EventConstructionRunned?.Invoke(this);
            }
            if (points > 0)
            {
                ConstructionProgressUpdatedListeners?.Invoke(ProductionCycle.GetProgress());
            }
            if (done)
            {
                Finish();
            }
        }

        /// <summary>
        /// Takes its materials from the stock once the stock holds them; true once it has them.
        /// </summary>
        private bool TakeMaterials()
        {
            if (!HasMaterials && BuildingManager.ResourceManager.TryTakeResources(Materials.ValueByResource))
            {
                HasMaterials = true;
                BuildingManager.GetState().RaiseConstructionMaterialsTaken(this);
            }
            return HasMaterials;
        }

        /// <summary>
        /// Ends the construction built: the listeners hear it and the building takes its place.
        /// </summary>
        public void Finish()
        {
            if (Canceled || Finished)
            {
                return;
            }
            Finished = true;
            ConstructionProgressUpdatedListeners?.Invoke(1f);
            ConstructionFinishedListeners?.Invoke(this);
            EventConstructionFinished?.Invoke(this);
            BuildingManager.OnConstructionFinished(this);
        }

        public override void RequestCancel()
        {
            if (Canceled || Finished)
            {
                return;
            }
            base.RequestCancel();
            ConstructionCanceledListeners?.Invoke(this);
        }
    }
}
