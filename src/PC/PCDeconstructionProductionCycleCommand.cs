/*
 * Drives a demolition through a production cycle sized from the building's deconstruction points
 * and fed each tick by a dedicated workforce sized from its construction slots. OnTick adds the
 * workforce's points and raises the run events on the tick the cycle starts running. It raises a
 * progress event whenever points were added and calls Finish once the cycle reports completion.
 * Finish and Cancel are guarded so each takes effect at most once and never after the other.
 * Finish hands the command to the building manager before marking it disposed.
 */
using System;
using PC.Citizens;
using PC.Logistics;

namespace PC
{
    /// <summary>
    /// A demolition worked in a production cycle: its workers' points each tick bring it to the
    /// points the archetype needs; then its products go to the stock and the structure is gone.
    /// Raises events as it runs, progresses and ends.
    /// </summary>
    public class PCDeconstructionProductionCycleCommand : PCDeconstructionCommand, IConstructionProductionCycleProvider, IProductionClient,
        IPCConstructionRequestsProvider, IPCDedicatedCitizenWorkforceProvider, IDisposableInstance
    {
        /// <summary>
        /// Created in Create with the points target; its progress drives GetProgress and IsRunning.
        /// </summary>
        private PCProductionCycle ProductionCycle;
        /// <summary>
        /// Set only at the very end of Finish; Cancel leaves it false.
        /// </summary>
        private bool Disposed;

        public PCResourceSet Products { get; private set; }
        public PCCitizenWorkforce DedicatedWorkforce { get; private set; }

        /// <summary>
        /// Where the carriers taking its products report, given by the logistics manager.
        /// </summary>
        public PCLogisticRequestProvider ConstructionRequestProvider { get; set; }

        public IBuildableArchetype GetConstructionArchetype => GetBuildableArchetype();

        public bool IsUpgradeCommand => false;

        public event Action DeconstructionRunnedListeners;
        public event Action<IPCConstructionRequestsProvider> EventConstructionRunned;
        public event Action<IPCConstructionRequestsProvider> EventConstructionFinished;
        public event Action<float> DeconstructionProgressUpdatedListeners;
        public event Action<PCDeconstructionCommand> DeconstructionProductsCollectedToHeapListeners;
        public event Action<PCDeconstructionCommand> DeconstructionFinishedCommandListeners;
        public event Action<IDisposableInstance> DeconstructionDisposedListeners;
        public event Action<IPCConstructionRequestsProvider> EventConstructionCanceled;

        public static PCDeconstructionProductionCycleCommand Create(PCBuildingManager buildingManager, PCStructureContent instanceToDeconstruct, PCResourceSet products)
        {
            var command = CreateInstance<PCDeconstructionProductionCycleCommand>();
            command.name = "Deconstruction";
            command.BuildingManager = buildingManager;
            command.InstanceToDeconstruct = instanceToDeconstruct;
            // A null structure leaves the archetype null, so both the points target and the
            // workforce slots below fall back to 1.
            command.SetBuildableArchetype(instanceToDeconstruct ? instanceToDeconstruct.GetBuildableArchetype() : null);
            command.Products = products;
            var archetype = command.GetBuildableArchetype();
            // Archetypes that are not a PCBuilding fall back to a single production point.
            int points = archetype is PCBuilding building ? building.GetDeconstructingProductionPoints() : 1;
            command.ProductionCycle = PCProductionCycle.Create(command, points);
            int slots = archetype is PCBuilding b ? b.GetConstructingWorkforceSlots() : 1;
            // Without a citizen manager no workforce is made, and OnTick then adds 0 points each
            // tick. Finish can still be called directly.
            if (buildingManager.CitizenManager)
            {
                // A single slot group with no required skill holds all the slots.
                command.DedicatedWorkforce = PCCitizenWorkforce.Create(buildingManager.CitizenManager, command, null, false, new[] { ((PCCitizenSkillAsset)null, slots) });
            }
            return command;
        }

        public PCProductionCycle GetProductionCycle() => ProductionCycle;

        public PCCitizenWorkforce GetPrimaryWorkforce() => DedicatedWorkforce;

        /// <summary>
        /// Once finished this reports 1 even if the cycle stopped short, since Finish can be called
        /// without the cycle completing.
        /// </summary>
        public float GetProgress() => Finished ? 1f : ProductionCycle.GetProgress();

        /// <summary>
        /// Running requires both the base command and the production cycle to be running.
        /// </summary>
        public override bool IsRunning() => base.IsRunning() && ProductionCycle.IsRunning();

        public bool WasDisposed() => Disposed;

        public void OnTick()
        {
            if (Finished || Canceled)
            {
                return;
            }
            // Read before the points are added, so the run events fire only on the tick the cycle
            // goes from not running to running.
            bool wasRunning = ProductionCycle.IsRunning();
            int points = DedicatedWorkforce ? DedicatedWorkforce.GetCalculatedProductionPoints() : 0;
            bool done = ProductionCycle.AddProductionPoints(points);
            if (!wasRunning && ProductionCycle.IsRunning())
            {
                DeconstructionRunnedListeners?.Invoke();
                EventConstructionRunned?.Invoke(this);
            }
            // Ticks that add no points raise no progress event.
            if (points > 0)
            {
                DeconstructionProgressUpdatedListeners?.Invoke(ProductionCycle.GetProgress());
            }
            if (done)
            {
                Finish();
            }
        }

        /// <summary>
        /// Ends the demolition: its products are collected and the structure is gone.
        /// </summary>
        public void Finish()
        {
            if (Finished || Canceled)
            {
                return;
            }
            // Set first, so a listener below that calls Finish or Cancel again returns at the
            // guard.
            Finished = true;
            // Listeners get a final progress of exactly 1, then the products event, then both
            // finish events, in that order.
            DeconstructionProgressUpdatedListeners?.Invoke(1f);
            DeconstructionProductsCollectedToHeapListeners?.Invoke(this);
            DeconstructionFinishedCommandListeners?.Invoke(this);
            EventConstructionFinished?.Invoke(this);
            // Runs after all finish events. Disposed is set only after it returns, so the manager
            // still sees a command that is not yet disposed.
            BuildingManager.OnDeconstructionFinished(this);
            Disposed = true;
            DeconstructionDisposedListeners?.Invoke(this);
        }

        public override void Cancel()
        {
            if (Finished || Canceled)
            {
                return;
            }
            // EventConstructionCanceled is raised only after the base cancellation has run.
            base.Cancel();
            EventConstructionCanceled?.Invoke(this);
        }
    }
}
