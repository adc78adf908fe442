/*
 * Switches the terrain selection between gathering from deposit groups and placing exploration
 * flags, based on whether the targeted tile is out of fog and has resources in the selection
 * circle. The toggle or the mass-gathering input starts the mode. Starting it claims an input
 * context for this object and sets an active flag. While that flag is set, Update re-checks each
 * newly targeted tile. Callbacks from the two selection controllers turn the toggle off once
 * neither sub-mode is left, and logistic and building events refresh a "current/max" logistic
 * actions label.
 */
using PC.Buildings;
using PC.Logistics;
using PC.Onboarding;
using PC.PCInput;
using System.Collections.Generic;
using PC.TerrainGrid;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace PC.UI
{
    public class PCUIScavengeOrExploreHandler : MonoBehaviour
    {
        #region Reference
            [SerializeField] private Toggle ThisToggle;
            [SerializeField] private TMPro.TextMeshProUGUI LogisticActionsLeftLabel;
        #endregion
        #region Dependencies
            [Inject] protected PCTerrainGridSelectionController TerrainGridSelectionController;
            [Inject] protected IInputManager InputManager;
            [Inject] private PCLogisticManager LogisticManager;
            [Inject] private PCOnboardingSequenceManager OnboardingSequenceManager;
            [Inject(Id = EViewType.Clusters)] private LazyInject<IView> ViewClusters;
            [Inject(Id = EViewType.NeedsFilter)] private LazyInject<IView> ViewFilters;
            [Inject(Id = EViewType.DepositGroup)] private LazyInject<IView> ViewDepositGroup;
            [Inject] private PCBuildingManager BuildingManager;
            [SerializeField, Inject] private LazyInject<PCDepositGroupSelectionController> DepositGroupSelectionController;
        #endregion
        #region Private vars
            /// <summary>
            /// The last tile Update evaluated. It starts as null, so the first active frame always
            /// runs the evaluation.
            /// </summary>
            private PCTerrainGridTile TargetTileCached = null;
            /// <summary>
            /// Fog state of the previously evaluated tile. It lets the visibility check treat
            /// moving from a hidden tile to a visible one as a reason to gather.
            /// </summary>
            private bool _wasInFogOfWar = false;
            /// <summary>
            /// Gates Update. Only CheckTileVisibilityAndStartScavengeExplorationMode sets it, and
            /// deactivation or the controller callbacks clear it.
            /// </summary>
            private bool _scavengeOrExploreActive = false;
        #endregion
        public void Initialize()
        {
            RegisterActions();
            RefreshLogisticActionsCount();
        }
        public void Update()
        {
            if (!_scavengeOrExploreActive)
            {
                return;
            }

            if (TargetTileCached != null && TargetTileCached.Equals(TerrainGridSelectionController.TargetTile))
            {
                return;
            }
            
            TargetTileCached = TerrainGridSelectionController.TargetTile;
            
            // The previous fog state must be passed before it is overwritten. Swapping these two
            // lines would compare the new tile with itself.
            ToggleScavExploModeBasedTileVisibility(_wasInFogOfWar);
            _wasInFogOfWar = TargetTileCached.IsHiddenInFogOfWar;
        }
        /// <summary>
        /// Example traces: hidden to visible starts gathering even with no resources. Visible to
        /// visible-without-resources switches to flag mode and hides the deposit view. Visible to
        /// hidden also switches to flag mode. Hidden to hidden changes nothing, so the current mode
        /// is kept.
        /// </summary>
        private void ToggleScavExploModeBasedTileVisibility(bool wasInFogOfWar)
        {
            if (TargetTileCached.IsNotHiddenInFogOfWar)
            {
                if (wasInFogOfWar || ContainsAnyResources())
                {
                    StartGathering();
                    TerrainGridSelectionController.ExplorationFlagMode = false;
                }
                else
                {
                    TerrainGridSelectionController.ExplorationFlagMode = true;
                    EndGathering();
                    DepositGroupSelectionController.Value.HideViewEvent.Invoke();
                }
            }
            else if (!wasInFogOfWar)
            {
                TerrainGridSelectionController.ExplorationFlagMode = true;
                EndGathering();
                DepositGroupSelectionController.Value.HideViewEvent.Invoke();
            }
        }
        /// <summary>
        /// Entry point for the mode. It has no previous fog state, so a visible tile starts
        /// gathering only if resources are in range, and every other case falls to flag mode.
        /// </summary>
        private void CheckTileVisibilityAndStartScavengeExplorationMode()
        {
            if (TerrainGridSelectionController.TargetTile == null)
            {
                return;
            }

            // The toolbar singleton may not exist, so its selection is hidden only when an
            // instance is present.
            if (PCUIToolbarSelectionController.Instance != null) 
            {
                PCUIToolbarSelectionController.Instance.HideToolbarSelection();
            }

            if (TerrainGridSelectionController.TargetTile.IsNotHiddenInFogOfWar && ContainsAnyResources())
            {
                StartGathering();
                TerrainGridSelectionController.ExplorationFlagMode = false;
            }
            else
            {
                TerrainGridSelectionController.ExplorationFlagMode = true;
                EndGathering();
                DepositGroupSelectionController.Value.HideViewEvent.Invoke();
                
            }

            // The context is tied to this gameObject, and DisableInputContext(gameObject) releases
            // that same owner when the mode ends.
            InputManager.EnableInputContext(EInputContext.FLAG_ALL, gameObject);
            _scavengeOrExploreActive = true;
        }
        private void RegisterActions()
        {
            // Each handler is removed before it is added, so calling Initialize again does not
            // create duplicate subscriptions.
            TerrainGridSelectionController.EventExplorationFlagModeChanged -= OnExplorationFlagModeChanged;
            TerrainGridSelectionController.EventExplorationFlagModeChanged += OnExplorationFlagModeChanged;
            DepositGroupSelectionController.Value.OnAreaScavengeChangedEvent -= AreaScavengeChangedEvent;
            DepositGroupSelectionController.Value.OnAreaScavengeChangedEvent += AreaScavengeChangedEvent;
            InputManager.MassGathering -= HandleSgavengeExploModeFromKey;
            InputManager.MassGathering += HandleSgavengeExploModeFromKey;
            LogisticManager.GetState().NonSerializedLogisticActionsCountChangedEvent -= OnLogisticActionsCountChangedEvent;
            LogisticManager.GetState().NonSerializedLogisticActionsCountChangedEvent += OnLogisticActionsCountChangedEvent;
            BuildingManager.GetState().CreatedStructures.EventNonSerializedStorageInstancesCountChanged -= OnStoragesCountChanged;
            BuildingManager.GetState().CreatedStructures.EventNonSerializedStorageInstancesCountChanged += OnStoragesCountChanged;
            BuildingManager.GetState().CreatedStructures.EventNonSerializedScavengerCampAdded -= OnScavengerCampAddedOrRemoved;
            BuildingManager.GetState().CreatedStructures.EventNonSerializedScavengerCampAdded += OnScavengerCampAddedOrRemoved;
            BuildingManager.GetState().CreatedStructures.EventNonSerializedScavengerCampRemoved -= OnScavengerCampAddedOrRemoved;
            BuildingManager.GetState().CreatedStructures.EventNonSerializedScavengerCampRemoved += OnScavengerCampAddedOrRemoved;
        }
        /// <summary>
        /// Runs when the toggle changes. Selecting it also tries to trigger the exploration help
        /// sequence.
        /// </summary>
        public void ScavengeOrExploreSelected(bool selected)
        {
            if (selected)
            {
                OnboardingSequenceManager.GetState().TryTriggerSequenceById(PCDataOnboardingSequenceTuple.EStartingIDKey.HELP_EXPLORE, false);
            }
            
            // On a joystick, turning the toggle off first commits pending work before teardown: it
            // confirms the deposit selection if that view is open, or otherwise places a flag on a
            // selectable highlighted tile.
            if (InputManager.IsJoystick && !selected)
            {
                if (DepositGroupSelectionController.Value.IsActiveView)
                {
                    DepositGroupSelectionController.Value.OnConfirmingInput(true);
                }
                else if (TerrainGridSelectionController.ExplorationFlagMode && TerrainGridSelectionController.CanHighlightOrSelectSomething())
                {
                    TerrainGridSelectionController.TrySetExplorationFlag();
                }
            }

            if (selected)
            {
                CheckTileVisibilityAndStartScavengeExplorationMode();
            }
            else
            {
                DisableSgavengeAndExplorationMode();
            }
        }
        /// <summary>
        /// The mass-gathering input acts as a switch: it turns the mode off when active and on
        /// otherwise. It is ignored while the clusters or needs-filter views are open.
        /// </summary>
        private void HandleSgavengeExploModeFromKey()
        {
            if (ViewClusters.Value.IsActiveView() || ViewFilters.Value.IsActiveView())
            {
                return;
            }
            if (_scavengeOrExploreActive)
            {
                DisableSgavengeAndExplorationMode();
                return;
            }

            ThisToggle.isOn = true;
            CheckTileVisibilityAndStartScavengeExplorationMode();
        }
        /// <summary>
        /// Teardown order matters: editing ends while the deposit view still counts as active, and
        /// only then is the view hidden. The input context is released last.
        /// </summary>
        private void DisableSgavengeAndExplorationMode()
        {
            EndGathering();
            DepositGroupSelectionController.Value.HideViewEvent.Invoke();
            TerrainGridSelectionController.ExplorationFlagMode = false;
            _scavengeOrExploreActive = false;
            InputManager.DisableInputContext(gameObject);
        }
        /// <summary>
        /// The toggle goes off only when flag mode is off and the deposit view is also inactive.
        /// This mirrors AreaScavengeChangedEvent.
        /// </summary>
        private void OnExplorationFlagModeChanged()
        {
            if (!TerrainGridSelectionController.ExplorationFlagMode && !DepositGroupSelectionController.Value.IsActiveView)
            {
                _scavengeOrExploreActive = false;
                ThisToggle.isOn = false;
            }
        }
        /// <summary>
        /// When area scavenging turns off and no flag mode is active, nothing is left to do, so the
        /// toggle is cleared.
        /// </summary>
        private void AreaScavengeChangedEvent(bool active)
        {
            if (!active && !TerrainGridSelectionController.ExplorationFlagMode)
            {
                _scavengeOrExploreActive = false;
                ThisToggle.isOn = false;
            }
        }
        /// <summary>
        /// Formats the label as "current/max", for example 3 remaining of 5 shows "3/5". It runs on
        /// init and on every logistic, storage or scavenger camp change.
        /// </summary>
        private void RefreshLogisticActionsCount()
        {
            PCLogisticManagerState logisticManagerState = LogisticManager.GetState();
            int maxJobCount = logisticManagerState.MaxLogisticActions;
            LogisticActionsLeftLabel.text = $"{logisticManagerState.CurrentLogisticActions}/{maxJobCount}";
        }
        private void OnLogisticActionsCountChangedEvent()
        {
            RefreshLogisticActionsCount();
        }
        private void OnStoragesCountChanged(int count)
        {
            RefreshLogisticActionsCount();
        }
        private void OnScavengerCampAddedOrRemoved(PCBuildingInstance building)
        {
            RefreshLogisticActionsCount();
        }
        /// <summary>
        /// Show is called only when the view is hidden. Editing is enabled in both cases.
        /// </summary>
        public void StartGathering()
        {
            if(!ViewDepositGroup.Value.IsActiveView())
            {
                ViewDepositGroup.Value.Show();
            }
            
            DepositGroupSelectionController.Value.EnableEditing();
        }
        /// <summary>
        /// Only stops editing. Callers hide the view separately through HideViewEvent.
        /// </summary>
        public void EndGathering()
        {
            if (ViewDepositGroup.Value.IsActiveView())
            {
                DepositGroupSelectionController.Value.DisableEditing();
            }
        }
        /// <summary>
        /// Uses the target tile as both ends of the selection with the controller's circle range.
        /// The building list is discarded, and the result is true when at least one resource entry
        /// is found.
        /// </summary>
        private bool ContainsAnyResources()
        {
            PCDepositGroup.GetSelectedData(TerrainGridSelectionController.TargetTile, TerrainGridSelectionController.TargetTile,
                DepositGroupSelectionController.Value.CircleRange,
                PCTerrainGridController.Instance, out List<PCBuildingInstance> _, out List<PCDepositGroup.ResourceData> resources, false, true);
            
            return resources.Count > 0;
        }
    }
}
