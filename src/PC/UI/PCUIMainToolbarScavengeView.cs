/*
 * Drives one toolbar toggle and the R key shortcut for a combined scavenge / explore area tool.
 * When the mode starts, the fog of war state of the hovered tile picks the sub-mode. A visible
 * tile raises MassGatheringSelected and turns off the grid controller's ExplorationFlagMode. A
 * tile hidden in fog turns that flag on, raises MassGatheringDeselected and hides the deposit
 * group view. While the mode is active, Update switches between the two as the cursor crosses the
 * fog edge. Events from the grid and deposit controllers end the mode when both exploration and
 * area scavenging are off. One of the two Setup methods must run first, because they create the
 * toggle and subscribe every handler.
 */
using Zenject;
using PC.PCInput;
using UnityEngine;
using PC.TerrainGrid;
using UnityEngine.Events;
using VM;

namespace PC.UI
{
    public class PCUIMainToolbarScavengeView : PCUISelectableGroup
    {
        public UnityEvent MassGatheringSelected;
        public UnityEvent MassGatheringDeselected;
        public UnityEvent EventExploreAreaClick;
        public UnityEvent EventExploreAreaCancel;

        [SerializeField]
        private string TooltipText = "Scavenge Area (R)";
        [SerializeField] 
        private VMDescriptiveTooltipContent ScavengeAreaTooltip;
        [SerializeField] 
        private VMSpriteAsset ExploreIcon;

        [Inject]
        protected GenericMonoFactory Factory;
        [Inject]
        protected PCTerrainGridSelectionController TerrainGridSelectionController;
        [Inject]
        protected IInputManager InputManager;
        [SerializeField, Inject(Id = EViewType.DepositGroup)]
        private LazyInject<IView> ViewDepositGroup;
        [SerializeField, Inject]
        private LazyInject<PCDepositGroupSelectionController> DepositGroupSelectionController;

        /// <summary>
        /// Toggle created by Setup or SetupForPrototype; it is null until one of them has run.
        /// </summary>
        private PCUISelectableObject ScavengeAreaOrExplorationSelectable;
        /// <summary>
        /// Fog state of the target tile on the previous Update. Update uses it so that events fire
        /// only on a change of state, not every frame.
        /// </summary>
        private bool _wasInFogOfWar;
        private bool _scavengeOrExploreActive;

        public void Update()
        {
            if (!_scavengeOrExploreActive)
                return;
            
            // The previous state is passed before it is overwritten. For example, if the last
            // frame's tile was in fog and this frame's tile is visible, scavenge is selected once.
            // The next frame then sees false and does nothing.
            ToggleScavExploModeBasedTileVisibility(_wasInFogOfWar);
            _wasInFogOfWar = TerrainGridSelectionController.TargetTile.IsHiddenInFogOfWar;
        }

        private void ToggleScavExploModeBasedTileVisibility(bool wasInFogOfWar)
        {
            if (TerrainGridSelectionController.TargetTile.IsNotHiddenInFogOfWar)
            {
                if (wasInFogOfWar)
                {
                    MassGatheringSelected.Invoke();
                    TerrainGridSelectionController.ExplorationFlagMode = false;
                }
            }
            else
            {
                if (!wasInFogOfWar)
                {
                    TerrainGridSelectionController.ExplorationFlagMode = true;
                    MassGatheringDeselected.Invoke();
                    DepositGroupSelectionController.Value.HideViewEvent.Invoke();
                }
            }
        }

        /// <summary>
        /// Runs the same branches as the per-frame toggle but without the change check, so the
        /// chosen sub-mode is applied at once when the mode starts.
        /// </summary>
        private void CheckTileVisibilityAndStartScavengeExplorationMode()
        {
            if (TerrainGridSelectionController.TargetTile.IsNotHiddenInFogOfWar)
            {
                MassGatheringSelected.Invoke();
                TerrainGridSelectionController.ExplorationFlagMode = false;
            }
            else
            {
                TerrainGridSelectionController.ExplorationFlagMode = true;
                MassGatheringDeselected.Invoke();
                DepositGroupSelectionController.Value.HideViewEvent.Invoke();
            }

            _scavengeOrExploreActive = true;
        }

        /// <summary>
        /// Parents this group under the given toolbar item, places the new toggle in this group's
        /// own Content and adds it to Selectables. It shows only the plain text tooltip.
        /// </summary>
        public void Setup(PCUISelectableObject parentSelectable)
        {
            parentSelectable.ChildGroup = this;
            parentSelectable.Text = "Management";
            ScavengeAreaOrExplorationSelectable = Factory.Create<PCUISelectableObject>(SelectablePrefab, Content);
            ScavengeAreaOrExplorationSelectable.gameObject.SetActive(true);            
            ScavengeAreaOrExplorationSelectable.Tooltip.SetText(TooltipText);            
            Selectables.Add(ScavengeAreaOrExplorationSelectable);

            RegisterActions();
        }

        /// <summary>
        /// Places the toggle in the given category group's Content instead of this group's own
        /// Content and makes it the default selectable. It also swaps the plain tooltip for the
        /// descriptive one.
        /// </summary>
        public void SetupForPrototype(PCUISelectableObject parentSelectable, PCUISelectableGroup categoryGroup)
        {
            parentSelectable.ChildGroup = this;
            var originalChild = SelectableTree;
            ScavengeAreaOrExplorationSelectable = Factory.Create<PCUISelectableObject>(SelectablePrefab, categoryGroup.Content);
            ScavengeAreaOrExplorationSelectable.gameObject.SetActive(true);
            ScavengeAreaOrExplorationSelectable.Tooltip.SetText(TooltipText);
            DefaultSelectable = ScavengeAreaOrExplorationSelectable.Toggle;
            SetupTooltips();

            RegisterActions();
        }
        
        private void SetupTooltips()
        {
            ScavengeAreaOrExplorationSelectable.Tooltip.SetContentPrefab(ScavengeAreaTooltip);
            var areaTooltipContent = ScavengeAreaOrExplorationSelectable.Tooltip.Content<VMDescriptiveTooltipContent>();
            areaTooltipContent.Setup("Scavenge / Explore Area",
                "Set scavenging zones to collect resources from. To select target area, click and drag over desired surface on explored area. Set explore zones to discover new parts of the map. To select target area, click and drag over desired surface on unexplored area.", "",
                "Keyboard shortcut R");
        }

        /// <summary>
        /// Each handler is removed before it is added, so calling a Setup method again does not
        /// subscribe it twice.
        /// </summary>
        private void RegisterActions()
        {
            ScavengeAreaOrExplorationSelectable.OnSelectableValueChangedAction -= ScavengeOrExploreSelected;
            ScavengeAreaOrExplorationSelectable.OnSelectableValueChangedAction += ScavengeOrExploreSelected;
            
            TerrainGridSelectionController.EventExplorationFlagModeChanged -= OnExplorationFlagModeChanged;
            TerrainGridSelectionController.EventExplorationFlagModeChanged += OnExplorationFlagModeChanged;

            DepositGroupSelectionController.Value.OnAreaScavengeChangedEvent -= AreaScavengeChangedEvent;
            DepositGroupSelectionController.Value.OnAreaScavengeChangedEvent += AreaScavengeChangedEvent;
            
            InputManager.MassGathering -= HandleSgavengeExploModeFromKey;
            InputManager.MassGathering += HandleSgavengeExploModeFromKey;
        }

        
        public void ScavengeOrExploreSelected(PCUISelectableObject a, bool selected)
        {
            // With a joystick, deselecting the toggle also acts as a confirm. It commits an open
            // deposit group selection, or places an exploration flag when one can be placed. This
            // must happen before DisableSgavengeAndExplorationMode, which hides the deposit view
            // and clears ExplorationFlagMode.
            if (InputManager.IsJoystick)
            {
                if (!selected) //unselected
                {
                    if (DepositGroupSelectionController.Value.IsActiveView)
                    {
                        DepositGroupSelectionController.Value.OnConfirmingInput(true);
                    }
                    else if (TerrainGridSelectionController.ExplorationFlagMode && TerrainGridSelectionController.CanHighlightOrSelectSomething()) //if in scav/explore mode
                    {
                        TerrainGridSelectionController.TrySetExplorationFlag();
                    }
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

        private void HandleSgavengeExploModeFromKey()
        {
            // The key toggles the mode. Turning it on marks the toolbar toggle as selected and
            // starts the mode directly.
            if (_scavengeOrExploreActive)
                DisableSgavengeAndExplorationMode();
            else
            {
                ScavengeAreaOrExplorationSelectable.SetSelected(true, false);
                CheckTileVisibilityAndStartScavengeExplorationMode();
            }
        }
        
        private void DisableSgavengeAndExplorationMode()
        {
            MassGatheringDeselected.Invoke();
            DepositGroupSelectionController.Value.HideViewEvent.Invoke();
            TerrainGridSelectionController.ExplorationFlagMode = false;
            _scavengeOrExploreActive = false;
        }

        /// <summary>
        /// Ends the mode and clears the toggle only when exploration is off and the deposit view is
        /// closed. Switching from explore to scavenge keeps the deposit view open, so it does not
        /// end the mode.
        /// </summary>
        private void OnExplorationFlagModeChanged()
        {
            if (!TerrainGridSelectionController.ExplorationFlagMode && //exploration flag off
                !DepositGroupSelectionController.Value.IsActiveView) // deposit ui off
            {
                _scavengeOrExploreActive = false;
                ScavengeAreaOrExplorationSelectable.SetSelected(false, false);
            }
        }

        /// <summary>
        /// Matches OnExplorationFlagModeChanged: turning area scavenging off ends the mode only if
        /// exploration is off as well.
        /// </summary>
        private void AreaScavengeChangedEvent(bool active)
        {
            if (!active && //scavenge mode off
                !TerrainGridSelectionController.ExplorationFlagMode) //exploration flag off
            {
                _scavengeOrExploreActive = false;
                ScavengeAreaOrExplorationSelectable.SetSelected(false, false);
            }
        }
    }
}
