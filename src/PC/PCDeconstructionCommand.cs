using PC.Citizens;

namespace PC
{
    /// <summary>
    /// A demolition standing on a structure: what is being taken down, until it is gone and its
    /// products returned, or until it is cancelled and the content stands again.
    /// </summary>
    public class PCDeconstructionCommand : PCStructureContent, IDeconstructionCommand, IWorkforceProvider
    {
        protected PCBuildingManager BuildingManager;
        protected PCStructureContent InstanceToDeconstruct;
        protected bool Finished;
        protected bool Canceled;

        public PCStructureContent GetInstanceToDeconstruct() => Finished ? null : InstanceToDeconstruct;

        /// <summary>
        /// What is being taken down, also once it is gone.
        /// </summary>
        public PCStructureContent GetInstanceToDeconstructUnsafe() => InstanceToDeconstruct;

        public bool ExistInstanceToDeconstruct() => GetInstanceToDeconstruct();

        public override IBuildableArchetype GetBuildableArchetype() => base.GetBuildableArchetype() ?? InstanceToDeconstruct?.GetBuildableArchetype();

        public override EStructureType GetStructureType() => EStructureType.PreDeconstruction;

        public virtual bool IsRunning() => !Finished && !Canceled;

        public bool IsDeconstructionFinished() => Finished;

        /// <summary>
        /// Stops the demolition: what was being taken down stands again.
        /// </summary>
        public virtual void Cancel()
        {
            if (Finished || Canceled)
            {
                return;
            }
            Canceled = true;
            BuildingManager.OnDeconstructionCanceled(this);
        }
    }
}
