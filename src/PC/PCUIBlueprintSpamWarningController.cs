/*
 * Warns the player when repeated placements of one buildable would need more resources than were
 * held when that chain of placements began. Each construction-started event adds the buildable's
 * construction materials to a running total. When the buildable differs from the last one, both
 * sets are cleared first and current stock of each material is snapshotted. If the resource
 * manager reports that the snapshot does not cover the total, the fixed warning tooltip is shown
 * at a scaled offset; otherwise it is hidden. Cancelling building from the grid selection or the
 * toolbar clears the chain, and handlers are bound in OnEnable and unbound in OnDisable.
 */
using UnityEngine;
using Zenject;
using VM;
using PC.TerrainGrid;
using JetBrains.Annotations;
using PC.UI;

namespace PC
{
    public class PCUIBlueprintSpamWarningController : MonoBehaviour
    {
        [Inject] private PCResourceManager ResourceManager;
        [Inject] private PCResourceSet.Factory ResourceSetFactory;
        
        [Inject] private VMFixedTooltipController TooltipController;
        
        [Inject(Id = "CoreEventBuildingConstructionStarted")] PCCoreEventIBuildableArchetypeParameter CoreEventBuildingConstructionStarted;
        
        [CanBeNull] [InjectOptional] protected PCTerrainGridSelectionController SelectionController;
        [Inject] private PCUIBuildingsToolbarView MainToolbarView;
        
        /// <summary>
        /// Running sum of construction materials for every placement since the buildable last
        /// changed or the chain was reset.
        /// </summary>
        private PCResourceSet ResourcesNeededForBlueprintChain;
        /// <summary>
        /// Stock of each material of the current buildable, read once when the chain starts, so
        /// every later placement is compared against the starting amounts rather than current
        /// stock.
        /// </summary>
        private PCResourceSet CurrentResourcesStateSnapshot;
        private PCResourceSet ConstructionMaterials;
        
        [SerializeField] public int WarningTooltipOffset = 100;
        [SerializeField] private VMFixedTooltip WarningTooltip;
        
        /// <summary>
        /// Last buildable seen. A different one starts a new chain, and ResetStates sets it to null
        /// so the next placement also starts one.
        /// </summary>
        private IBuildableArchetype CurrentBuildableArchetype;
        
        /// <summary>
        /// Both sets are created here so that ResetResourceSets and the construction handler can
        /// use them from the first event on.
        /// </summary>
        private void Awake()
        {
            ResourcesNeededForBlueprintChain = ResourceSetFactory.Create();
            CurrentResourcesStateSnapshot = ResourceSetFactory.Create();
        }

        private void OnEnable()
        {
            WarningTooltip.Content<VMDescriptiveTooltipContent>().Setup(LocalizationStaticKeys.TOOLTIPDESCRIPTIONS_BlueprintsWarningHeader.GetTranslationFromId(), 
                LocalizationStaticKeys.TOOLTIPDESCRIPTIONS_BlueprintsWarningDescription.GetTranslationFromId());
           
            SelectionController.BuildingCanceled += ResetStates;
            MainToolbarView.EventBuidlingCanceledOnUi += ResetStates;
            
            CoreEventBuildingConstructionStarted.Event += HandleConstructionStarted;
        }

        private void HandleConstructionStarted(IBuildableArchetype buildableArchetype)
        {
            // Example: placing one buildable three times at 5 wood each with 12 wood snapshotted
            // compares totals of 5, 10 and 15 against a snapshot that stays 12.
            var newConstruction = CurrentBuildableArchetype != buildableArchetype;
            
            if(newConstruction)
            {
                ConstructionMaterials = buildableArchetype.GetConstructionMaterials();
                CurrentBuildableArchetype = buildableArchetype;
                
                // Clearing before the snapshot loop keeps the previous buildable's materials out
                // of both sets.
                ResetResourceSets();
                
                foreach (var resource in ConstructionMaterials.ValueByResource)
                {
                    var currentResource = resource.Key;
                    CurrentResourcesStateSnapshot.AddResource(currentResource, ResourceManager
                                                                                   .GetResourceAmount(currentResource.GetId()));
                }
            }

            // Runs on every event, including the first of a chain, so the total always includes
            // the placement just started.
            ResourcesNeededForBlueprintChain.AddFromAnother(ConstructionMaterials);
            
            if (!ResourceManager.HaveAllResourcesInOtherSet(ResourcesNeededForBlueprintChain.ValueByResource,
                                                            CurrentResourcesStateSnapshot.ValueByResource))
            {
                // The offset is set before showing so the tooltip opens at the scaled position.
                SetTooltipOffset();
                WarningTooltip.ShowTooltip();
            }
            else
            {
                HideWarningTooltip();
            }
        }

        private void OnDisable()
        {
            SelectionController.BuildingCanceled -= ResetStates;
            
            CoreEventBuildingConstructionStarted.Event -= HandleConstructionStarted;
            
            MainToolbarView.EventBuidlingCanceledOnUi -= ResetStates;

            //Needed to not get error when game is being closed and destroy is called after controller is disposed
            if (PCGameController.gameReloadingOrQuitting) return;
            
            HideWarningTooltip();
        }

        /// <summary>
        /// The resource sets are Unity objects, so they are released explicitly here.
        /// </summary>
        private void OnDestroy()
        {
            DestroyImmediate(ResourcesNeededForBlueprintChain);
            DestroyImmediate(CurrentResourcesStateSnapshot);
            DestroyImmediate(ConstructionMaterials);
        }

        #region Utility

        private void ResetStates()
        {
            HideWarningTooltip();
            ResetResourceSets();

            CurrentBuildableArchetype = null;
        }

        private void ResetResourceSets()
        {
            ResourcesNeededForBlueprintChain.ClearSet();
            CurrentResourcesStateSnapshot.ClearSet();
        }

        private void HideWarningTooltip()
        {
            // Puts the shared tooltip controller's offset back to 10, replacing the scaled value
            // set by SetTooltipOffset.
            TooltipController.TooltipOffset = 10;
            WarningTooltip.HideTooltip();
        }
        
        private void SetTooltipOffset()
        {
            // Scales by the world x-scale; for example, 100 at a lossy scale of 0.5 gives 50.
            TooltipController.TooltipOffset = (int)(WarningTooltipOffset * transform.lossyScale.x); 
        }
        #endregion
    }
}
