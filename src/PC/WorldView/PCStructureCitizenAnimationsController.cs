/*
 * Configures and coordinates citizen animations for a structure's workers, including work done
 * away from the building at resource deposits. Awake gathers animation nodes from the enclosing
 * building view, the moving building capsule, or this object. GetAvailableNode hands out random
 * free nodes and occupies them. TryGetExternalResourceDepositInstance walks the structure's
 * production chain to pick a deposit for a worker and records it as occupied until FreeDeposit
 * releases it. It refuses once the share of workers on deposits exceeds a set limit.
 */
using System.Collections.Generic;
using System.Linq;
using ModsToolkit;
using UnityEngine;

namespace PC.WorldView {
    public class PCStructureCitizenAnimationsController : MonoBehaviour {
        [field: SerializeField]
        public List<string> ExternalProductionAnimations { get; private set; }
        [SerializeField]
        public string ExternalProductionWalkingToAnimation;
        [SerializeField]
        public string ExternalProductionWalkingToItem;
        [SerializeField]
        public string ExternalProductionReturnWalkingAnimation;
        [SerializeField]
        public string ExternalProductionReturnWalkingItem;
        [SerializeField]
        public string ExternalProductionReturnFinishAnimation; 
        [SerializeField]
        public float ExternalProductionReturnFinishAnimationDuration; 
     
        [SerializeField]
        public bool BoatShouldBeEnabled; 

        /// <summary>
        /// Cap on occupied deposits divided by the sum of occupied deposits and unavailable
        /// animation nodes; it is checked before each deposit assignment.
        /// </summary>
        [Header("External production")]
        [SerializeField]
        [Range(0, 1)]
        private float PercentageOfWorkersOnExternalDeposits = 0.5f;
        [SerializeField]
        public Vector2 ExternalProductionWorkingTimeRange = new Vector2(10, 15);
        /// <summary>
        /// Deposits handed out by TryGetExternalResourceDepositInstance and not yet freed; their
        /// count feeds the share check.
        /// </summary>
        private List<PCResourceDepositInstance> OccupiedDeposits = new List<PCResourceDepositInstance>();
        private ModStructureCitizenAnimationNode[] AllAnimationNodes;
        private void Awake() {
           // The search root is, in order of precedence, the building view, then the moving
           // building capsule, then this object itself.
           var gameObjectToSearch = this.gameObject;
            var buildingView = GetComponentInParent<PCWorldViewBuilding>();
            if (buildingView != null) {
                gameObjectToSearch = buildingView.gameObject;
            } else {
                var buildingAreaCapsule = GetComponentInParent<PC.TerrainGrid.PCMovingBuildingCapsule>();
                if (buildingAreaCapsule != null) {
                    gameObjectToSearch = buildingAreaCapsule.gameObject;
                }
            }

            if (!gameObjectToSearch) {
                Debug.LogError("Ther is no gameObjectToSearch!");
                return;
            }
            // Includes inactive children; GetAvailableNode checks activity later, on each query.
            AllAnimationNodes = gameObjectToSearch.GetComponentsInChildren<ModStructureCitizenAnimationNode>(true);
        }
        public bool TryGetExternalResourceDepositInstance(out PCResourceDepositInstance depositInstance, PCResourceDepositInstance excludedDepositInstance = null) {
            depositInstance = null;
            // The comparison is strict, so a share exactly at the limit still allows one more
            // deposit. With a limit of 0.5, 2 occupied deposits and 2 unavailable nodes give 0.5
            // and pass, while 3 and 2 give 0.6 and fail.
            if (ExternalProductionAnimations == null || ExternalProductionAnimations.Count == 0 || GetPercentageOfWorkersOnExternalDeposits() > PercentageOfWorkersOnExternalDeposits) {
                return false;
            }
            // Each link of the structure, production client and resource production chain must be
            // of the expected type, or no deposit is given.
            var building = GetComponentInParent<PCWorldViewStructure>().ProductionCycle;
            if (building == null) {
                return false;
            }
            var productionModule = building.GetProductionClient as PCBuildingFunctionModuleProductionSubmodule;
            if (productionModule == null) {
                return false;
            }

            var resourceProductionModule = productionModule.LinkedUser as PCBuildingFunctionModuleResourceProduction;
            if (resourceProductionModule == null) {
                return false;
            }
            
            // The module's current range resource provider is preferred when it is neither the
            // excluded deposit nor already occupied.
            if (resourceProductionModule.CurrentRangeResourceProvider != null && resourceProductionModule.CurrentRangeResourceProvider != excludedDepositInstance && !OccupiedDeposits.Contains(resourceProductionModule.CurrentRangeResourceProvider)) {
                depositInstance = resourceProductionModule.CurrentRangeResourceProvider as PCResourceDepositInstance;
                OccupiedDeposits.Add(depositInstance);
                return true;
            }
            // Otherwise a random in-range deposit is chosen from those neither occupied nor
            // excluded. The excluded argument lets a caller ask for a deposit other than one it
            // already has.
            var availableDeposits = resourceProductionModule.DepositsInRange.Where(deposit => !OccupiedDeposits.Contains(deposit.Value) && deposit.Value != excludedDepositInstance);

            if (availableDeposits.Any()) {
                depositInstance = availableDeposits.GetRandomElement().Value;
                OccupiedDeposits.Add(depositInstance);
                return true;
            }
            return false;
        }

        float GetPercentageOfWorkersOnExternalDeposits() {
            float occupiedDepsCount = OccupiedDeposits.Count;
            float allWorkers = AllAnimationNodes
                .Where(node => !node.IsAvailable)
                .Count();
            // Zero is returned when there are no deposits and no unavailable nodes, which avoids a
            // division by zero.
            float totalWorkers = occupiedDepsCount + allWorkers;
            if (totalWorkers == 0) {
                return 0;
            }

            return occupiedDepsCount / totalWorkers;
        }

        public void FreeDeposit(PCResourceDepositInstance depositInstance){
            if (!OccupiedDeposits.Contains(depositInstance)) {
                Debug.LogWarning($"Deposit instance: {depositInstance?.name} was not found in list of occupied deposits of {nameof(PCStructureCitizenAnimationsController)} of {transform?.parent?.name} building!");
            }
            // Remove still runs after the warning; it changes nothing for an untracked deposit and
            // drops a single entry for a tracked one.
            OccupiedDeposits.Remove(depositInstance);
        }

        public ModStructureCitizenAnimationNode GetAvailableNode() {
            // Null-conditional access yields null when Awake never filled the node array.
            // Candidates must be available, not ignored and active in the hierarchy; the pick is
            // random and is occupied before being returned.
            var node = AllAnimationNodes?
                .Where(animationNode => animationNode.IsAvailable && !animationNode.ShouldBeIgnored && animationNode.gameObject.activeInHierarchy)
                .GetRandomElement();
            if (node != null) {
                node.Occupy();
            }
            return node;
        }
    }
}
