/*
 * Shows one upgrade target for a placed building as a button. Setup binds the button to the
 * current building instance and to one next-level building, fills the structure view model for
 * that target and wires the click and pointer handlers. Hovering previews the upgrade by turning
 * on construction mode and a distance line in the building manager, and leaving turns that preview
 * off. A click starts the upgrade and then hides the owning upgrade view. Setup must run before
 * any click or pointer event, because every handler reads the instance and target that Setup
 * stores.
 */
using System;
using PC.Logistics;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using VM.MVVM;
using Zenject;
using PC.Citizens;
using PC.ViewModels;

namespace PC.UI
{
    public class PCUIBuildingUpgradeButton : PCUIBasicButton
    {
        [Inject]
        private PCBuildingManager BuildingManager;

        [Inject(Id = "CoreEventBuildingConstructionStarted")]
        private PCCoreEventIBuildableArchetypeParameter CoreEventBuildingConstructionStarted;

        [SerializeField]
        public MVVMBindFixedTooltip Tooltip;

        [SerializeField]
        public PCWorldViewStructureViewModel StructureViewModel;

        /// <summary>
        /// Upgrade target set in Setup. It is pushed into StructureViewModel again on hover and on
        /// workforce changes.
        /// </summary>
        PCBuilding NextLevelBuilding;

        PCBuildingInstance CurrentBuildingInstance;

        /// <summary>
        /// Closest global logistic receiver to the building's logistic point, looked up in each
        /// Setup. When it is null, no workforce subscription is made.
        /// </summary>
        private PCLogisticRequestReceiver CurrentLogisticReceiver;

        PCUITooltipContentStructureDetails TootlipContent;

        /// <summary>
        /// Each Setup that finds a receiver appends one unsubscribe delegate to this chain, and
        /// Hide invokes the chain.
        /// </summary>
        private Action ClearCallbacksAction;

        private PCUIBuildingUpgradeView UpgradeView;

        public void Setup(PCBuildingInstance currentBuildingInstance, PCBuilding nextLevelBuilding)
        {
            // Passes no upgrade view, so Upgrade has no panel to hide after a click.
            Setup(currentBuildingInstance, nextLevelBuilding, null);
        }

        public void Setup(PCBuildingInstance currentBuildingInstance, PCBuilding nextLevelBuilding, PCUIBuildingUpgradeView upgradeView = null)
        {
            this.CurrentBuildingInstance = currentBuildingInstance;
            this.NextLevelBuilding = nextLevelBuilding;
            this.UpgradeView = upgradeView;

            CurrentLogisticReceiver = CurrentBuildingInstance.GetStructureInstance().StatesManager.GetClosestLogisticRequestReceiver(ERequestConstrain.Global, CurrentBuildingInstance.GetStructureInstance().LogisticPoint, true);

            StructureViewModel.Set(NextLevelBuilding);
            // These three assignments tell the view model which instance and building the upgrade
            // starts from, and that the view model belongs to an upgrade button.
            StructureViewModel.BuildingInstanceToUpgradeFrom = currentBuildingInstance;
            StructureViewModel.BuildingToUpgradeFrom = currentBuildingInstance.Building;
            StructureViewModel.IsViewModelFromUpgradeButton = true;

            // The upgrade view reuses buttons for different targets. Clearing the listeners first
            // keeps one Upgrade listener per button.
            Button.onClick.RemoveAllListeners();
            Button.onClick.AddListener(Upgrade);
            
            // Removing before adding keeps a single subscription when Setup runs again on a reused
            // button.
            OnPointerEnterAction -= PointerEnterAction;
            OnPointerEnterAction += PointerEnterAction;
            
            OnPointerExitAction -= PointerExitAction;
            OnPointerExitAction += PointerExitAction;

            if(CurrentLogisticReceiver)
            {
                CurrentLogisticReceiver.RelatedWorkforce.EventWorkforceValueChanged -= OnWorkforceValueChanged;
                CurrentLogisticReceiver.RelatedWorkforce.EventWorkforceValueChanged += OnWorkforceValueChanged;

                // The lambda reads the field when it runs, so it unsubscribes from whichever
                // receiver is stored at the time Hide is called.
                ClearCallbacksAction += () => { CurrentLogisticReceiver.RelatedWorkforce.EventWorkforceValueChanged -= OnWorkforceValueChanged; };
            }
        }

        public void Upgrade()
        {
            // Hides the tooltip before the building changes and the owning panel may close.
            Tooltip.TryHideTooltip();

            // The immediate upgrade runs only when the test controller instance exists and its
            // InstantBuilding flag is set. Every other case takes the normal Upgrade path.
            if(PCArchTestController.Instance && PCArchTestController.Instance.InstantBuilding)
            {
                CurrentBuildingInstance.UpgradeImmediate(NextLevelBuilding);
            }
            else
            {
                CurrentBuildingInstance.Upgrade(NextLevelBuilding);
            }

            // Ends the preview that PointerEnterAction started, using the same two calls as
            // PointerExitAction.
            BuildingManager.ChooseBuildingToVisualizeDistanceLine(null);
            BuildingManager.GetState().NotifyConstructionModeOff();
            
            if(UpgradeView)
            {
                UpgradeView.Hide();
            }
        }

        protected void PointerEnterAction(PCUIView view)
        {
            // Runs before the interactable check, so the view model is refreshed even when no
            // preview is shown.
            StructureViewModel.Set(NextLevelBuilding);

            if(!CurrentBuildingInstance.IsStructureInteractable)
            {
                return;
            }

            BuildingManager.ChooseBuildingToVisualizeDistanceLine(CurrentBuildingInstance);
            BuildingManager.GetState().NotifyConstructionModeOn(NextLevelBuilding, CurrentBuildingInstance);
        }
        
        protected void PointerExitAction(PCUIView view)
        {
            // Mirrors the guard in PointerEnterAction, so the exit calls pair with the enter calls
            // as long as the flag does not change in between.
            if(!CurrentBuildingInstance.IsStructureInteractable)
            {
                return;
            }

            BuildingManager.ChooseBuildingToVisualizeDistanceLine(null);
            BuildingManager.GetState().NotifyConstructionModeOff();
        }
        
        public override void Hide()
        {
            base.Hide();

            // The null-conditional call covers the case where Setup never found a receiver and
            // nothing was appended.
            ClearCallbacksAction?.Invoke();
        }

        private string GetTootlipDescription()
        {
            return NextLevelBuilding.GetDescription();
        }

        /// <summary>
        /// The workforce argument is not read. Any workforce change simply sets the same target on
        /// the view model again.
        /// </summary>
        private void OnWorkforceValueChanged(PCCitizenWorkforce workforce)
        {
            StructureViewModel.Set(NextLevelBuilding);
        }
    }
}
