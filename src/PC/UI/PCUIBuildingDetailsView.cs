/*
 * Shows details for whatever is selected on the terrain grid: a structure, a building or road
 * blueprint, a moving building, a tile or a world view. Initialize subscribes to selection and
 * input events, and each path turns its input into an IStructureDetailsProvider and passes it to
 * InvokeRefresh, which feeds PCStructureViewModel and shows the panel if it is hidden. The Setup
 * overloads reset the view and record CurrentObject, CurrentStructureInstance and the tile before
 * refreshing. Show starts onboarding sequences based on the building shown and binds the
 * next/previous buttons, which cycle through other instances of the same building; Hide unbinds
 * them. Uninstall undoes the subscriptions and clears the references, and OnDestroy calls it.
 */
#region

using System;
using System.Linq;
using PC.Buildings;
using PC.Logistics;
using PC.Onboarding;
using PC.PCInput;
using PC.TechTree;
using PC.TerrainGrid;
using PC.ViewModels;
using PC.WorldView;
using UnityEngine;
using UnityEngine.Events;
using VM;
using Zenject;
using Vector2 = UnityEngine.Vector2;

#endregion

namespace PC.UI
{
    public class PCUIBuildingDetailsView : PCUIAnimatedPanelView
    {
        private bool Initialized = true;


        /// <summary>
        /// Receives the provider in InvokeRefresh. Its Building, StructureInstance and construction
        /// flags also decide which onboarding sequence Show starts.
        /// </summary>
        [SerializeField] private PCStructureViewModel ViewModel;
        /// <summary>
        /// Its activeSelf is one of the conditions for both Institute_Panel triggers.
        /// </summary>
        [SerializeField] private GameObject           BuildingInstanceMode;

        /// <summary>
        /// Invoked by InvokeRefresh only when a structure instance was passed in.
        /// </summary>
        [SerializeField] private PCUIEventStructureInstance EventStructureDetailsOpened;
        /// <summary>
        /// Invoked by Hide with CurrentStructureInstance, which may be null.
        /// </summary>
        [SerializeField] private PCUIEventStructureInstance EventStructureDetailsClose;

        /// <summary>
        /// Raised from ResetView. EventShow is raised from Setup(structure, deposit) before the
        /// refresh.
        /// </summary>
        public UnityEvent EventHide;
        public UnityEvent EventShow;

        [Inject] private PCOnboardingSequenceManager OnboardingSequenceManager;
        [Inject] private PCTechTreeManager           TechTreeManager;


        [Inject] private PCTerrainGridController GridController;

        /// <summary>
        /// Optional binding, so this may be null when nothing is bound.
        /// </summary>
        [InjectOptional] private PCWorldObjectController WorldObjectController;

        [Inject] private PCBuildingManager BuildingManager;
        [Inject] private PCLogisticManager LogisticManager;

        [Inject] private PCInput.IInputManager InputManager;

        [InjectOptional] private PCTerrainGridSelectionController SelectionController;

        /// <summary>
        /// Resolved through .Value only inside CreateGatheringArea.
        /// </summary>
        [Inject] protected LazyInject<PCDepositGroupSelectionController> DepositGroupSelectionController;

        [Inject(Id = EViewType.NeedsFilter)] private global::Zenject.LazyInject<IView> ViewNeedsFilter;

        [Inject(Id = "CoreEventScavengingStarted")] private VMEventVoid CoreEventScavengingStarted;

        /// <summary>
        /// Holds what is being shown: a structure, building or road instance, a resource deposit, a
        /// tile, a PCBuilding or a PCLogisticRoad. The Refresh overloads compare it with their
        /// argument to decide whether a same-model refresh is allowed.
        /// </summary>
        [NonSerialized] public object CurrentObject;

        /// <summary>
        /// The object passed to ViewModel.Set. The next/previous handlers and CreateGatheringArea
        /// also read it.
        /// </summary>
        private IStructureDetailsProvider StructureDetailsProvider;

        /// <summary>
        /// Used by CancelDeconstructionClicked when there is no structure instance to cancel
        /// through.
        /// </summary>
        private PCTerrainGridTile CurrentObjectTile;

        private bool MarkedToDeselect;

        /// <summary>
        /// Last known controller state. AdaptToJoystick only acts when the new value differs from
        /// it.
        /// </summary>
        private bool WasJoystick;

        /// <summary>
        /// Set by the Refresh overloads and copied into the view model on each InvokeRefresh.
        /// Setup(PCBuilding) and Setup(PCLogisticRoad) pass no needs, so they clear it.
        /// </summary>
        private PCResourceSet CurrentConstructionMaterialNeeds;

        private RTS_Camera RTS_Camera;

        /// <summary>
        /// Chooses between Institute_1_info_bubble on the first qualifying Show and Institute_Panel
        /// on later ones. Uninstall resets it.
        /// </summary>
        private bool WasFirstInstituteSequenceShown; //No persistency neeed
        public PCStructureInstance CurrentStructureInstance { get; private set; }
        /// <summary>
        /// True after Setup accepts a structure or deposit. ResetView sets it back to false.
        /// </summary>
        public bool               WasSetup                  { get; private set; }

        /// <summary>
        /// Set in Setup to a building instance that has a citizen immigration function. Nothing
        /// shown here clears it when another building is set up.
        /// </summary>
        public IStructureDetailsProvider PreviousRadioStructure;

        /// <summary>
        /// Raised near the end of InvokeRefresh with the structure argument, which is null for
        /// building, road and moving-building refreshes.
        /// </summary>
        public event Action<PCStructureInstance> EventRefresh;

        //Init
        public void Initialize(PCUIController uiController)
        {
            Initialized   = true;
            
            // Each handler added here is removed again in Uninstall.
            OnboardingSequenceManager.EventOnboardingSequenceFinished. Event += OnFinishTriggerInstituteOnboarding;

            SelectionController.EventMovingBuildingInstanceSelected += Refresh;
            SelectionController.StructureSelectedEvent              += RefreshIfDifferentBuilding;
            SelectionController.StructureDeselectedEvent            += Deselect;
            SelectionController.BuildingCanceled                    += Hide;
            SelectionController.EventMovingBuildingInstanceDeselected += DeselectMovingBuilding;

            InputManager.EventUICancelLongPress += OnUIForceClose;
            InputManager.EventActiveControllerChangedToJoystick += AdaptToJoystick;

            transform.GetComponent<RectTransform>();

            RTS_Camera = RTS_Camera.Instance;
            // The panel starts inactive until it is shown.
            gameObject.SetActive(false);
        }

        /// <summary>
        /// The null checks let this run again from OnDestroy after an earlier call. Once the fields
        /// below are cleared, the onboarding and selection blocks are skipped.
        /// </summary>
        public override void Uninstall()
        {
            WasFirstInstituteSequenceShown = false;
            if (OnboardingSequenceManager != null)
            {
                OnboardingSequenceManager.EventOnboardingSequenceFinished. Event -= OnFinishTriggerInstituteOnboarding;
            }
            
            if (SelectionController != null)
            {
                SelectionController.EventMovingBuildingInstanceSelected -= Refresh;
                SelectionController.StructureSelectedEvent              -= RefreshIfDifferentBuilding;
                SelectionController.StructureDeselectedEvent            -= Deselect;
                SelectionController.BuildingCanceled                    -= Hide;
                SelectionController.EventMovingBuildingInstanceDeselected -= DeselectMovingBuilding;
            }

            if (InputManager != null)
            {
                InputManager.EventUICancelLongPress -= OnUIForceClose;
                InputManager.EventActiveControllerChangedToJoystick -= AdaptToJoystick;
                // These two handlers are added in Show. Removing them here also covers a panel
                // destroyed while shown, and removing a handler that is not attached does nothing.
                InputManager.EventNextBuildingButtonDown            -= OnNextBuildingButton;
                InputManager.EventPreviousBuildingButtonDown        -= OnPreviousBuildingButton;
            }

            BuildingManager = null;
            WorldObjectController = null;
            SelectionController = null;
            DepositGroupSelectionController = null;
            GridController = null;
            CurrentObjectTile = null;
            ViewNeedsFilter = null;
            CurrentObject = null;
            CurrentStructureInstance = null;
            StructureDetailsProvider = null;
            RTS_Camera = null;
            CoreEventScavengingStarted = null;
            OnboardingSequenceManager = null;
            ViewModel = null;
            BuildingInstanceMode = null;
            EventStructureDetailsOpened = null;
            EventStructureDetailsClose = null;
            CurrentConstructionMaterialNeeds = null;
            EventHide = null;
            EventShow = null;
            EventRefresh = null;
            
            base.Uninstall();
        }
        
        protected override void OnDestroy()
        {
            Uninstall();
            base.OnDestroy();
        }

        /// <summary>
        /// A long press on UI cancel closes the panel through the same path as a deselection.
        /// </summary>
        private void OnUIForceClose()
        {
            Deselect(null);
        }

        /// <summary>
        /// When the "Seq_Institute_Panel" sequence finishes and an institute, built and with an
        /// unlocked ExperienceAcademy_Node, is on screen in instance mode, this marks the finish as
        /// handled and triggers Institute_Panel again.
        /// </summary>
        private void OnFinishTriggerInstituteOnboarding(PCOnboardingSequenceInstance onboardingSequenceInstance)
        {
            if (onboardingSequenceInstance.ID == "Seq_Institute_Panel")
            {
                var condition1 = ViewModel.Building.GetAssetID() == "Institute_L0" || ViewModel.Building.GetAssetID() ==  "Institute_L1" ||
                                 ViewModel.Building.GetAssetID() == "Institute_L2";
                var condition2 = !ViewModel.IsDuringConstructionOrDeconstruction;
                var condition3 = ViewModel.StructureInstance != null;
                
                // If the perk id is missing, TryGetValue leaves node null and condition4 is false.
                TechTreeManager.GetState().PerksById.TryGetValue("ExperienceAcademy_Node", out var node);
                var condition4 = node != null && !node.IsLocked();

                if (condition1 && condition2 && condition3 && condition4 && BuildingInstanceMode.activeSelf)
                {
                    OnboardingSequenceManager.GetState().WasFinishEventInvokedForInstituteSequence = true;
                    OnboardingSequenceManager.GetState().TryTriggerSequenceById(PCDataOnboardingSequenceTuple.EStartingIDKey.Institute_Panel);
                }
            }
        }

        /// <summary>
        /// The parameter is ignored. It exists so the method matches StructureDeselectedEvent.
        /// </summary>
        private void Deselect(PCStructureInstance a)
        {
            Hide();
        }

        /// <summary>
        /// Passes blockRefreshOnSameModel, so selecting the same structure again only refreshes the
        /// view model instead of calling Set.
        /// </summary>
        private void RefreshIfDifferentBuilding(PCStructureInstance structureInstance)
        {
            StructureDetailsProvider = structureInstance;
            InvokeRefresh(structureInstance, true);
        }

        /// <summary>
        /// No structure is passed, so EventStructureDetailsOpened does not fire and EventRefresh
        /// receives null.
        /// </summary>
        private void Refresh(PCMovingBuildingInstance movingBuildingInstance)
        {
            StructureDetailsProvider = movingBuildingInstance;
            InvokeRefresh();
        }

        private void DeselectMovingBuilding()
        {
            // ResetView raises EventHide and clears WasSetup before the panel hides.
            ResetView();
            Hide();
        }

        public override void Show()
        {
            // Removing before adding keeps exactly one subscription of each handler when Show runs
            // repeatedly.
            InputManager.EventNextBuildingButtonDown-=OnNextBuildingButton;
            InputManager.EventPreviousBuildingButtonDown-=OnPreviousBuildingButton;
            InputManager.EventNextBuildingButtonDown+=OnNextBuildingButton;
            InputManager.EventPreviousBuildingButtonDown+=OnPreviousBuildingButton;
            
            base.Show();

            // Without a building there is nothing to check for onboarding.
            if (!ViewModel.Building)
            {
                return;
            }

            // This check runs independently of the if/else chain below, so it can fire together
            // with one of its branches.
            if (ViewModel.Building && ViewModel.Building.IsDerelict && ViewModel.StructureInstance &&
                ViewModel.StructureInstance.Visibility != PCTerrainGridTileVisibilityController.Visibility.Hidden)
            {
                OnboardingSequenceManager.GetState().TryTriggerSequenceById(PCDataOnboardingSequenceTuple.EStartingIDKey.SiteClearance_disaster_agrarian);
            }

            var instituteCondition1 = ViewModel.Building.GetAssetID() == "Institute_L0" || ViewModel.Building.GetAssetID() ==  "Institute_L1" ||
                                      ViewModel.Building.GetAssetID() == "Institute_L2";
            var instituteCondition2 = !ViewModel.IsDuringConstructionOrDeconstruction;
            var instituteCondition3 = ViewModel.StructureInstance != null;

            // True for derelict buildings and also for buildings with a resource deposit.
            var socialHallDerelictCondition1 = ViewModel.Building.IsDerelict || ViewModel.Building.ResourceDeposit;

            TechTreeManager.GetState().PerksById.TryGetValue("ExperienceAcademy_Node", out var node);
            var instituteCondition4 = node != null && !node.IsLocked();

            var warehouseCondition1 = ViewModel.Building.GetAssetID() == "Warehouse_L0" || ViewModel.Building.GetAssetID() ==  "Warehouse_L1" ||
                                      ViewModel.Building.GetAssetID() == "Warehouse_L2";
            var warehouseCondition2 = !ViewModel.IsDuringConstructionOrDeconstruction;
            var warehouseCondition3 = ViewModel.StructureInstance != null;

            // Only the first matching branch runs. For example, Institute_L1 still under
            // construction fails instituteCondition2, skips both Institute_Panel branches, reaches
            // the plain instituteCondition1 branch, and triggers the info bubble.
            if (ViewModel.Building.IsHighNeedsCategory() && !ViewModel.IsDuringConstructionOrDeconstruction &&
                ViewModel.StructureInstance != null)
            {
                OnboardingSequenceManager.GetState().TryTriggerSequenceById(PCDataOnboardingSequenceTuple.EStartingIDKey.firstFacilityShown);
            } else if (warehouseCondition1 && warehouseCondition2 && warehouseCondition3 &&
                       LogisticManager.GetState().CurrentLogisticActions >
                       2) //114_third-warehouse-with-buildings-between-queue :  If there is more than two orders in line, the alert "New building under construction" shows up - reset from the beginning the alert "Structures need to be within range of a warehouse", if the rule was activated prior to the new building commission order
            {
                // Calls the trigger once for each created structure whose content is a
                // construction command, not just once.
                foreach (var structure in BuildingManager.GetState().CreatedStructures.Structures)
                {
                    if (structure && (structure.GetStructureContent() as PCConstructionCommand) != null)
                    {
                        OnboardingSequenceManager.GetState()
                                                 .TryTriggerSequenceById(PCDataOnboardingSequenceTuple.EStartingIDKey.newBuildingUnderConstruction, true);
                    }
                }
            }
            else if (instituteCondition1 && instituteCondition2 && instituteCondition3 && instituteCondition4 && BuildingInstanceMode.activeSelf && WasFirstInstituteSequenceShown)
            {
                OnboardingSequenceManager.GetState().TryTriggerSequenceById(PCDataOnboardingSequenceTuple.EStartingIDKey.Institute_Panel);
            }
            else if (instituteCondition1 && instituteCondition2 && instituteCondition3 && instituteCondition4 && BuildingInstanceMode.activeSelf && !WasFirstInstituteSequenceShown)
            {
                OnboardingSequenceManager.GetState().TryTriggerSequenceById(PCDataOnboardingSequenceTuple.EStartingIDKey.Institute_1_info_bubble);
                WasFirstInstituteSequenceShown = true;
            }else if (instituteCondition1)
            {
                OnboardingSequenceManager.GetState().TryTriggerSequenceById(PCDataOnboardingSequenceTuple.EStartingIDKey.Institute_1_info_bubble);
                WasFirstInstituteSequenceShown = true;
            }else if (socialHallDerelictCondition1)
            {
                OnboardingSequenceManager.GetState().TryTriggerSequenceById(PCDataOnboardingSequenceTuple.EStartingIDKey.SocialHallDerelict);
            }
        }

        public override void Hide()
        {
            // The close event is raised before the cycle buttons are unbound and before the base
            // hide runs.
            EventStructureDetailsClose?.Invoke(CurrentStructureInstance);
            InputManager.EventNextBuildingButtonDown-=OnNextBuildingButton;
            InputManager.EventPreviousBuildingButtonDown-=OnPreviousBuildingButton;
            base.Hide();
        }

        public void ExecuteHide()
        {
            // Deactivates the object directly, without the close event or the unbinding that Hide
            // performs.
            gameObject.TrySetActive(false);
        }

        private void InvokeRefresh(PCStructureInstance structure = null, bool blockRefreshOnSameModel = false)
        {
            if (structure)
            {
                // A structure that provides neither a building nor a building instance is kept
                // only if it has content that is not a stopped construction command. With no
                // content, or a construction command that is not running, the panel deselects and
                // returns without raising any events.
                if (!structure.ProvideBuilding && !structure.ProvideBuildingInstance)
                {
                    if (!structure.GetStructureContent() ||
                        (structure.GetStructureContent() is PCConstructionCommand constructionCommand && !constructionCommand.IsRunning()))
                    {
                        DeselectMovingBuilding();
                        return;
                    }
                }

                // A passed structure instance becomes the provider for the view model, whatever
                // provider the caller set before.
                StructureDetailsProvider = structure;
            }

            ViewModel.CurrentConstructionMaterialNeeds = CurrentConstructionMaterialNeeds;

            // Set rebinds the view model. RefreshModelView only updates it, and is chosen when
            // blocking is requested and the view model already holds this provider.
            if (!blockRefreshOnSameModel || ViewModel.StructureDetailsProvider != StructureDetailsProvider)
            {
                ViewModel.Set(StructureDetailsProvider);
            }
            else
            {
                ViewModel.RefreshModelView();
            }

            // Opening happens here, so any refresh path also shows a hidden panel.
            if (!IsShown)
            {
                Show();
            }

            EventRefresh?.Invoke(structure);

            if (structure)
            {
                EventStructureDetailsOpened?.Invoke(structure);
            }
        }

        public void SetupWithRadioStructure()
        {
            // The view model is told to start expedition setup on show only after an immigration
            // building has been set up.
            if (PreviousRadioStructure != null)
            {
                ViewModel.StartExpeditionSetupOnShow = true;
            }
        }

        //Kick Off
        public void Setup(PCStructureInstance structure, PCResourceDepositInstance resourceDeposit = null)
        {
            //Testing indicates there is need to make sure that view is reseted , when setup is invoked
            ResetView();

            // ResetView has already run, so a rejected call still leaves the view reset with
            // EventHide raised.
            if (!structure && !resourceDeposit)
            {
                Debug.LogError("Setup was called with null structure and resourceDeposit");
                return;
            }

            // Lazy initialization runs before CenterTile and the content are read below.
            if (structure && structure.RequiredLazyInitialization)
            {
                structure.LazyInitialization();
            }
            
            WasSetup                 = true;
            StructureDetailsProvider = structure;
            CurrentObject = (structure) ? structure : (resourceDeposit as object);
            // Without a structure, the tile comes from the deposit's own structure instance.
            CurrentObjectTile        = structure ? structure.CenterTile : resourceDeposit.GetStructureInstance().CenterTile;

            if (structure)
            {
                CurrentStructureInstance = structure;

                // For building or road content, the provider and CurrentObject become the content
                // instance, and CurrentStructureInstance is read back from that provider.
                if (structure.GetStructureContent() is PCBuildingInstance building)
                {
                    
                    if (building.GetFunctionInstanceByType<PCBuildingFunctionCitizenImmigration>() != null)
                    {
                        PreviousRadioStructure = building;
                    }
                    
                    StructureDetailsProvider = building;
                    CurrentObject            = building;
                    CurrentStructureInstance = StructureDetailsProvider.ProvideStructureInstance;
                }
                else if (structure.GetStructureContent() is PCLogisticRoadInstance road)
                {
                    StructureDetailsProvider = road;
                    CurrentObject            = road;
                    CurrentStructureInstance = StructureDetailsProvider.ProvideStructureInstance;
                }
            }

            // EventShow fires before InvokeRefresh, which may still deselect the panel if the
            // structure has no usable content.
            EventShow?.Invoke();
            InvokeRefresh(structure);
        }

        public void Setup(PCBuilding building)
        {
            // The provider must be set here because Refresh only records CurrentObject. Refreshing
            // the same building twice takes the lighter RefreshModelView path.
            StructureDetailsProvider = building;
            Refresh(building);
        }
        
        public void Setup(PCLogisticRoad road)
        {
            StructureDetailsProvider = road;
            Refresh(road);
        }

        //Kick Off
        public void Setup(PCWorldViewBase viewBase)
        {
            // CurrentObject is cleared first, so an empty view leaves it null. Setup below
            // replaces the tile with the structure or deposit unless both are null.
            if (viewBase != null)
            {
                CurrentObject = null;
                if (viewBase.ExistContent())
                {
                    CurrentObject = viewBase.TerrainGridTile;
                    Setup(viewBase.GetAsStructureInstance(), viewBase.TerrainGridTile.Content.GetResource());
                }
            }
        }

        //Kick Off
        public void Setup(PCTerrainGridTile tile)
        {
            // Same flow as the world-view overload: the tile stays in CurrentObject only if Setup
            // rejects both a null structure and a null deposit.
            if (tile != null)
            {
                CurrentObject = null;
                if (tile.Content.IsSomeContent())
                {
                    CurrentObject = tile;
                    Setup(tile.Content.GetStructure(), tile.Content.GetResource());
                }
            }
        }

        public void Refresh(PCBuilding building, PCResourceSet needs = null)
        {
            if (!building)
            {
                return;
            }

            CurrentConstructionMaterialNeeds = needs;
            // Compares against the previous CurrentObject, so the first refresh for a new building
            // rebinds the view model and a repeat only refreshes it.
            var blockRefreshOnSameModel = CurrentObject == building;
            CurrentObject = building;
            InvokeRefresh(blockRefreshOnSameModel: blockRefreshOnSameModel);
        }

        public void Refresh(PCLogisticRoad road, PCResourceSet needs = null)
        {
            if (!road)
            {
                return;
            }

            CurrentConstructionMaterialNeeds = needs;
            var blockRefreshOnSameModel      = CurrentObject == road;
            CurrentObject = road;
            InvokeRefresh(blockRefreshOnSameModel: blockRefreshOnSameModel);
        }

        public void CancelButtonClick(PCUIBuildingActivityConstructionView.ECancelType cancelType)
        {
            // Any other cancel type does nothing except the refresh below.
            switch (cancelType)
            {
                case PCUIBuildingActivityConstructionView.ECancelType.CancelConstruction:
                    DemountButtonClicked();
                    break;
                case PCUIBuildingActivityConstructionView.ECancelType.CancelDeconstruction:
                    CancelDeconstructionClicked();
                    break;
            }

            // The refresh can close the panel if the structure no longer has usable content (see
            // InvokeRefresh).
            InvokeRefresh(CurrentStructureInstance);
        }

        public void DemountButtonClicked()
        {
            WorldObjectController.DemountObject(CurrentStructureInstance);

            // Clears any building chosen for the distance-line display, so it does not stay after
            // the demount.
            if (BuildingManager && BuildingManager.ChosenBuildingToVisualizeDistanceLine)
            {
                BuildingManager.ChooseBuildingToVisualizeDistanceLine(null);
            }
        }

        public void CancelDeconstructionClicked()
        {
            // With a structure instance, only a deconstruction command in its content is
            // cancelled. Without one, the cancel goes through the grid at the stored tile.
            if (CurrentStructureInstance)
            {
                var deconstructionCommand = CurrentStructureInstance.GetStructureContent() as PCDeconstructionCommand;
                if (deconstructionCommand != null)
                {
                    deconstructionCommand.Cancel();
                }
            }
            else
            {
                GridController.CancelDemountObjectAtTile(CurrentObjectTile);
            }
        }

        public void AnimatedHide()
        {
        }

        public override void ResetView()
        {
            base.ResetView();

            WasSetup = false;
            EventHide?.Invoke();
        }

        public void RefreshCurrentSelection()
        {
            // Runs the tile Setup again for the tile currently selected.
            Setup(SelectionController.GetCurrentSelectedTile());
        }

        /// <summary>
        /// Creates a deposit gathering area centred on the current structure. It does this only
        /// when the structure has a resource deposit instance that allows a new group.
        /// </summary>
        public void CreateGatheringArea()
        {
            if (StructureDetailsProvider != null)
            {
                var selectionController = DepositGroupSelectionController.Value;

                if (StructureDetailsProvider.ProvideStructureInstance.GetResourceDepositInstance() &&
                    StructureDetailsProvider.ProvideStructureInstance.GetResourceDepositInstance().CanCreateNewDepositGroup())
                {
                    var structureInstance = StructureDetailsProvider.ProvideStructureInstance;
                    // Half the smaller footprint side, rounded up, minus one, but no less than
                    // UnitsPerTile / 2 (integer division). For example, a 5×3 footprint gives
                    // ceil(1.5) − 1 = 1, so UnitsPerTile / 2 wins whenever it exceeds 1.
                    int initialRange      = Mathf.Max(Mathf.CeilToInt(.5f * Mathf.Min(structureInstance.GetSlotsXInWorld(), structureInstance.GetSlotsYInWorld())) - 1,
                        PCTerrainGridController.Instance.UnitsPerTile / 2);

                    // The group's start and end tile are both the structure's centre tile.
                    var depositGroup = selectionController.CreateNewDepositGroup(structureInstance.CenterTile, structureInstance.CenterTile, initialRange, true, false);
                    selectionController.CancelAreaSelection();

                    // When the needs-filter view is active, the group is not selected. The current
                    // selection is marked for refresh instead.
                    if (!ViewNeedsFilter.Value.IsActiveView())
                    {
                        selectionController.SelectDepositGroup(depositGroup);
                    }
                    else
                    {
                        SelectionController.MarkToRefreshCurrentSelection();
                    }

                    // Raised only when a group was actually created.
                    CoreEventScavengingStarted.Invoke();
                }

                // Runs whenever a provider exists, even if no group could be created.
                if (BuildingManager && BuildingManager.ChosenBuildingToVisualizeDistanceLine)
                {
                    BuildingManager.ChooseBuildingToVisualizeDistanceLine(null);
                }
            }
        }

        private void AdaptToJoystick(bool isJoystick)
        {
            // For example, switching from mouse to joystick hides the panel and clears the
            // selection. A second report of joystick does nothing.
            if (WasJoystick != isJoystick)
            {
                WasJoystick = isJoystick;
                Deselect(null);
                SelectionController.DeselectCurrent();
            }
        }

        public void OnPreviousBuildingButton()
        {
            if (StructureDetailsProvider.ProvideBuildingInstance == null)
            {
                return;
            }
            
            var building = StructureDetailsProvider.ProvideBuildingInstance;
            // Returns early for buildings that are not constructable, or that have one instance or
            // fewer, since there is nothing to cycle to.
            if(building.Building.Asset.Data.Constructable == false || building.Building.AllLevelsBuildingInstances.Count <= 1) return;

            var building_array = building.Building.AllLevelsBuildingInstances.ToArray();
            // If the current instance is not in the array, IndexOf returns −1. The helper then
            // starts at index 0 going forward, or at the last index going back.
            var index_of_current_building = Array.IndexOf(building_array, building);

            var next_building = GetNextNotNullBuildingInstance(building_array, index_of_current_building,-1).GetStructureInstance().WorldViewStructureHelperObject as PCWorldViewStructure;
            if (next_building != null)
            {
                // Selection and camera move to the other instance's world view. The panel itself
                // is not refreshed here.
                SelectionController.SetSelectedTransform(next_building.transform);
                RTS_Camera.SetTarget(next_building.transform,false,false);
            }
        }
        
        public void OnNextBuildingButton()
        {
            if (StructureDetailsProvider.ProvideBuildingInstance == null)
            {
                return;
            }
            
            var building = StructureDetailsProvider.ProvideBuildingInstance;
            if(building.Building.Asset.Data.Constructable ==false || building.Building.AllLevelsBuildingInstances.Count <= 1) return;

            
            var building_array = building.Building.AllLevelsBuildingInstances.ToArray();
            var index_of_current_building = Array.IndexOf(building_array,building);

            // Mirror of OnPreviousBuildingButton with the default step of +1.
            var next_building = GetNextNotNullBuildingInstance(building_array, index_of_current_building).GetStructureInstance().WorldViewStructureHelperObject as PCWorldViewStructure;
            if (next_building != null)
            {
                SelectionController.SetSelectedTransform(next_building.transform);
                RTS_Camera.SetTarget(next_building.transform,false,false);
            }
        }
        
        /// <summary>
        /// Steps one place in the given direction and wraps at either end. It recurses past null or
        /// destroyed entries. For example, with [A, null, C] and current index 0, going forward
        /// hits the null at 1 and returns C at 2. Going back from 0 wraps to C at 2.
        /// </summary>
        private PCBuildingInstance GetNextNotNullBuildingInstance(PCBuildingInstance[] buildingsArray, int currentIndex, int iterator = 1)
        {
            int nextIndex;

            if (iterator > 0)
            {
                nextIndex = (currentIndex >= buildingsArray.Length - 1) ? 0 : currentIndex + iterator;
                
            }
            else
            {
                nextIndex = (currentIndex <= 0) ? buildingsArray.Length - 1 : currentIndex + iterator;
            }

            var foundBuilding = buildingsArray[nextIndex];

            if (!foundBuilding)
            {
                return GetNextNotNullBuildingInstance(buildingsArray, nextIndex,iterator);
            }
            
            return foundBuilding;
        }

        public void HighlightRangeOfUpgradeBuilding(Tuple<PCBuilding, PCBuildingInstance> upgradeBuilding)
        {
            // The selection controller receives the building and its base instance to show the
            // upgrade range. ResetHighlightRangeOfUpgradeBuilding clears it.
            SelectionController.UpgradeBuildingWithRangeToVisualizeWithBaseInstance = upgradeBuilding;
        }

        public void ResetHighlightRangeOfUpgradeBuilding()
        {
            // The controller may have been cleared by Uninstall or never bound, hence the check.
            if (SelectionController)
            {
                SelectionController.UpgradeBuildingWithRangeToVisualizeWithBaseInstance = null;
            }
        }
    }
}
