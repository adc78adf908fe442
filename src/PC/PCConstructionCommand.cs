using System.Collections.Generic;
using PC.Citizens;
using PC.Logistics;
using UnityEngine;

namespace PC
{
    /// <summary>
    /// A construction standing on a structure until it is built: the archetype being built,
    /// its materials, the building it replaces (an upgrade, a packed moving building), its
    /// progress, and its end, built or cancelled.
    /// </summary>
    public class PCConstructionCommand : PCStructureContent, IConstructingCommand, IWorkforceProvider
    {
        protected PCResourceSet Materials;
        protected PCBuildingManager BuildingManager;
        protected bool Canceled;
        protected bool Finished;

        /// <summary>
        /// The building the construction replaces, if any.
        /// </summary>
        public PCStructureContent ExistitngInstance { get; protected set; }

        /// <summary>
        /// Whether it packs a building up to move it (rather than building one).
        /// </summary>
        public bool IsPackingProcess { get; protected set; }

        /// <summary>
        /// Whether cancelling it leaves something to demolish (work already done on the site).
        /// </summary>
        public bool NeedDeconstructionAfterCancel => GetProductionProgress() > 0f && ExistitngInstance == null;

        /// <summary>
        /// Whether it has taken its materials from the stock; it is worked on only then.
        /// </summary>
        public bool HasMaterials { get; protected set; }

        public PCResourceSet GetMaterials() => Materials;

        public List<GameObject> GetAllAvailablePrefabs() =>
            GetBuildableArchetype() is PCBuilding building ? building.GetAllAvailablePrefabs() : new List<GameObject> { GetBuildableArchetype()?.GetPrefab() };

        public override EStructureType GetStructureType() => EStructureType.PreConstruction;

        public virtual float GetProductionProgress() => Finished ? 1f : 0f;

        public virtual bool IsRunning() => !Canceled && !Finished;

        public bool IsConstructionRunning => IsRunning();

        /// <summary>
        /// The player asked to stop it: it ends cancelled and the materials it took go back.
        /// </summary>
        public virtual void RequestCancel()
        {
            if (Canceled || Finished)
            {
                return;
            }
            Canceled = true;
            BuildingManager.OnConstructionCanceled(this);
        }
    }
}
