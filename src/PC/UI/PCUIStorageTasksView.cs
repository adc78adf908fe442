/*
 * Runs a panel listing the logistic tasks of one storage building and fills a PCStorageTasksModel
 * that StorageTasksViewModel displays. From Initialize onward, construction and deconstruction
 * commands are tracked for the whole game. Each command is placed in the model only when it lies
 * within Defaults.Data.WarehouseRange tiles of the selected storage's receiver.
 * ShowTasksForStorageInstance clears the model, resolves the receiver, collects commands, requests
 * already being executed for the storage and open requests in range, then shows the panel. While
 * the panel is shown, new requests become candidate models that are assigned once ready; executor
 * completion or cancellation and request disposal remove them. Hide, HideContent and Uninstall
 * undo the subscriptions and clear the model.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PC.Buildings;
using PC.Logistics;
using PC.TechTree;
using PC.TerrainGrid;
using PC.ViewModels;
using PC.WorldView;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using Object = UnityEngine.Object;

namespace PC.UI
{
    
    /// <summary>
    /// IsShown comes from PCUIAnimatedPanelView; several handlers below do nothing while it is
    /// false.
    /// </summary>
    public class PCUIStorageTasksView : PCUIAnimatedPanelView
    {
        [Inject] private PCBuildingManager BuildingManager;
        [Inject] private PCExecutorsManager ExecutorsManager;
        [Inject] protected PCDefaults Defaults;
        [InjectOptional] protected PCWorldViewController WorldViewController;
        [Inject] private PCDepositGroupSelectionController DepositGroupSelectionController;
        [Inject] private PCCoroutineManager CoroutineManager;
        
        [InjectOptional] private PCTerrainGridSelectionController SelectionController;
        [Inject] private IResourceRequestManager ResourceRequestManager;

        [Inject] private PCScavengeRequestsManager ScavengersRequestManager;
        [Inject] private PCExploreRequestsManager ExploreRequestManager;
        [Inject] private PCEventRequestsManager EventRequestManager;
        [Inject] private PCTechTreeManager TechTreeManager;
        
        [Inject] public IUIController UIController;
        
        /// <summary>
        /// Raised with true on every Show call and with false whenever the panel is hidden or its
        /// content is reset.
        /// </summary>
        public event System.Action<bool> ToggleView;
        
        /// <summary>
        /// Receiver of the storage being shown; every range and receiver check in this class
        /// compares against it. While it is null, commands are recorded but not put into the model.
        /// </summary>
        private PCLogisticRequestReceiver RequestReceiverForFilteringTasks;
        
        
        /// <summary>
        /// All live construction and deconstruction commands, kept regardless of which storage is
        /// shown so they can be filtered again when another storage is selected; ClearAllRequests
        /// does not empty it.
        /// </summary>
        private List<PCStructureContent> StructureInstancesWithConstructionCommand =
            new List<PCStructureContent>();

        /// <summary>
        /// Request models waiting to become ready; each is removed when its ready event fires,
        /// whether or not it then passes the checks.
        /// </summary>
        private List<PCLogisticRequestModel> RequestsCandidatesList = new List<PCLogisticRequestModel>();
        /// <summary>
        /// Requests currently placed in the model; used to find a request by its executor and to
        /// take it out of the model when it is disposed.
        /// </summary>
        private List<PCLogisticRequest> StorageRequestsList = new List<PCLogisticRequest>();

        [SerializeField] private PCStorageTasksViewModel StorageTasksViewModel;
        [SerializeField] private ToggleGroup CategoryToggleGroup;

        private PCStorageTasksModel StorageTasksModel;
        
        /// <summary>
        /// Storage last passed to ShowTasksForStorageInstance; reset to null on hide and used as
        /// the starting point in SetNextStorageInstance.
        /// </summary>
        private PCStructureInstance CurrentStorageStructureInstance;

        /// <summary>
        /// Collected once in Initialize in hierarchy order; ShowTaskViewForStructureInstance
        /// indexes it in the reverse of the task group number.
        /// </summary>
        private Toggle[] CategoryToggles;

        /// <summary>
        /// Must run before the panel is used: it creates the model that every other method writes
        /// into and subscribes to the command events that keep
        /// StructureInstancesWithConstructionCommand current.
        /// </summary>
        public void Initialize()
        {
            var buildState = BuildingManager.GetState();

            buildState.EventConstructionCommandCreated += OnConstructionCommandCreated;
            buildState.EventConstructionCommandDisposed += OnConstructionCommandDisposed;
            buildState.EventDeconstructionCommandCreated += OnDeconstructionCommandCreated;
            buildState.EventDeconstructionCommandDisposed += OnDeconstructionCommandDisposed;

            // Selecting a warehouse or encampment while the panel is open switches the panel to
            // that building.
            SelectionController.StructureSelectedEvent += RefreshIfDifferentBuilding;
            
            StorageTasksModel = new PCStorageTasksModel();

            // Picks up commands that existed before this view; because the receiver is still null
            // here, they are only recorded, not placed in the model.
            foreach (PCStructureInstance structureInstance in buildState.CreatedStructures.Structures)
            {
                if (structureInstance && structureInstance.GetStructureContent() is PCConstructionCommand constructionCommand)
                {
                    TryAddStructureInstanceFromContent(constructionCommand);
                    continue;
                }

                if (structureInstance &&
                    structureInstance.GetStructureContent() is PCDeconstructionCommand deconstructionCommand)
                {
                    TryAddStructureInstanceFromContent(deconstructionCommand);
                }
            }
            
            StorageTasksViewModel.Set(StorageTasksModel);
            
            CategoryToggles = CategoryToggleGroup.GetComponentsInChildren<Toggle>();
        }

        private void RefreshIfDifferentBuilding(PCStructureInstance structureInstance)
        {
            // A closed panel ignores selection changes.
            if (IsShown == false)
            {
                return;
            }

            if (structureInstance.BuildingInstance == null)
            {
                return;
            }

            if (!structureInstance.BuildingInstance.IsWarehouseOrEncampmentBuilding())
            {
                return;
            }
            
            // No comparison with CurrentStorageStructureInstance is made, so selecting the storage
            // already shown reloads it.
            ShowTasksForStorageInstance(structureInstance);   
        }

        public void ShowTasksForStorageInstance(PCStructureInstance storageInstance)
        {
            // Null chooses a default: the first storage building, otherwise the encampment. With
            // neither, the panel is left as it is.
            if (storageInstance == null)
            {
                var structureInstances = BuildingManager.GetState().CreatedStructures.StorageBuildingInstances;

                if (!structureInstances.IsNullOrEmpty())
                {
                    storageInstance = structureInstances.First().GetStructureInstance();
                }
                else
                {
                    var encampmentInstance = BuildingManager.GetState().CreatedStructures.EncampmentInstance;
                    if (!encampmentInstance)
                    {
                        return;
                    }

                    storageInstance = encampmentInstance.GetStructureInstance();
                }
            }
            
            // Model lists are emptied before refilling so that tasks of the previous storage do
            // not carry over.
            ClearAllRequests();

            // Must be set before the next call, because the range and receiver checks there filter
            // against it.
            RequestReceiverForFilteringTasks = GetRequestHandlerProvider(storageInstance);
            
            InitializeAlreadyExistingRequestsForStorageInstance();
            
            // Show binds the dynamic events only when the panel was closed, so requests created
            // from here on become candidates.
            Show();

            // Receiver and storage are stored after the lists are filled, and listeners of the
            // model are notified once.
            StorageTasksModel.RequestReceiver = RequestReceiverForFilteringTasks;
            StorageTasksModel.StorageInstance = storageInstance;
            StorageTasksModel.InvokeEventModelChanged();

            CurrentStorageStructureInstance = storageInstance;
        }

        /// <summary>
        /// Rebuilds the model for the current receiver from three sources: the recorded commands,
        /// requests already being executed by executors based at this storage, and unassigned
        /// requests in range from the scavenge, resource, explore and event managers.
        /// </summary>
        private void InitializeAlreadyExistingRequestsForStorageInstance()
        {
            //TRY ADD ALL CONSTRUCT COMMANDS THAT ARE ON STRUCTURE INSTANCE
            foreach (PCStructureContent structureContent in StructureInstancesWithConstructionCommand)
            {
                // TryAdd repeats the range check against the new receiver; its Contains test keeps
                // the tracking list free of duplicates.
                TryAddStructureInstanceFromContent(structureContent);
            }

            //CHECKING IF THERE ARE ALREADY ASSIGNED REQUESTS TO THIS STORAGE
            foreach (PCLogisticRequestExecutor executor in ExecutorsManager.Executors)
            {
                if (executor && executor.IsExecutingRequest())
                {
                    // Only executors based at this storage count, and their requests go straight
                    // into the model without the range and reachability checks applied to
                    // candidates.
                    if (RequestReceiverForFilteringTasks == executor.ExecutorBase)
                    {
                        AddToListByExecutor(executor);
                    }
                }
            }

            PCResourceRequestManager resourceRequestManager = ResourceRequestManager as PCResourceRequestManager;

            // Union merges the managers' results without repeats, and only requests without an
            // executor are kept, since executed ones were added above.
            foreach (PCLogisticRequest request in 
                     ScavengersRequestManager.GetAllRequestInRangeOfReceiver(RequestReceiverForFilteringTasks)
                         .Union(resourceRequestManager.GetAllRequestInRangeOfReceiver(RequestReceiverForFilteringTasks))
                         .Union(ExploreRequestManager.GetAllRequestInRangeOfReceiver(RequestReceiverForFilteringTasks))
                         .Where(r => r.Executor == null)
                         .Union(EventRequestManager.GetAllRequestForReceiver(RequestReceiverForFilteringTasks))
                         .Where(r => r.Executor == null)
                     )
            {
                
                // Each request goes through the candidate path, so it is checked only when its
                // model reports it ready.
                AddRequestCandidate(request);
            }
        }

        public override void Show()
        {
            // Raising ToggleView and hiding the other info panels happen on every call, even when
            // the panel is already open.
            ToggleView?.Invoke(true);
            
            UIController.HideInfoPanels(gameObject, true);
            
            // Binding is skipped when the panel is already open, so the handler on the static
            // EventRequestCreated is not added twice.
            if (IsShown)
            {
                return;
            }
            
            BindToDynamicEvents();

            base.Show();
        }

        private void ResetContentAndCallHideEvents()
        {
            ToggleView?.Invoke(false);
            
            // Requests are cleared and events unbound only when the panel was open, matching the
            // binding done in Show.
            if (IsShown)
            {
                ClearAllRequests();

                UnbindFromDynamicEvents();
            }
            
            CurrentStorageStructureInstance = null;
        }
        
        public override void Hide()
        {
            ResetContentAndCallHideEvents();
            base.Hide();
        }

        public override void HideContent(bool instant = false)
        {
            ResetContentAndCallHideEvents();
            base.HideContent(instant);
        }

        private void BindToDynamicEvents()
        {
            // Completion and cancellation both take the executor's request out of the model.
            ExecutorsManager.EventExecutorRequestCanceled += RemoveRequestByExecutor;
            ExecutorsManager.EventExecutorRequestCompleted += RemoveRequestByExecutor;
            // This is a static event, so it reports requests created anywhere, and the handler
            // stays attached to this view until it is removed in UnbindFromDynamicEvents.
            PCLogisticRequest.EventRequestCreated += AddRequestCandidate;
        }

        private void UnbindFromDynamicEvents()
        {
            if (ExecutorsManager != null)
            {
                ExecutorsManager.EventExecutorRequestCanceled -= RemoveRequestByExecutor;
                ExecutorsManager.EventExecutorRequestCompleted -= RemoveRequestByExecutor;
            }

            PCLogisticRequest.EventRequestCreated -= AddRequestCandidate;
        }

        /// <summary>
        /// Empties the displayed tasks but keeps the recorded commands and pending candidates. The
        /// null checks cover a call made after Uninstall has set these fields to null.
        /// </summary>
        private void ClearAllRequests()
        {
            if (StorageRequestsList != null)
            {
                StorageRequestsList.Clear();
            }

            if (StorageTasksModel != null)
            {
                StorageTasksModel.ConstructionCommandStructureInstances.Clear();
                StorageTasksModel.DerelictScavengeRequestsDictionary.Clear();
                StorageTasksModel.DepositScavengeRequestsDictionary.Clear();
                StorageTasksModel.LogisticExploreRequests.Clear();
                StorageTasksModel.StockpileResourceTransferDictionary.Clear();
                StorageTasksModel.EventRequests.Clear();
            }
        }

        /// <summary>
        /// Records the command for later storage switches and places it in the model if the current
        /// storage covers it.
        /// </summary>
        private void TryAddStructureInstanceFromContent(PCStructureContent structureContent)
        {
            if (!StructureInstancesWithConstructionCommand.Contains(structureContent))
            {
                StructureInstancesWithConstructionCommand.Add(structureContent);
            }

            CheckReceiverRangeAndAssignToModel(structureContent);
        }

        private void CheckReceiverRangeAndAssignToModel(PCStructureContent structureContent)
        {
            // No storage shown yet, so the command is only recorded.
            if (!RequestReceiverForFilteringTasks)
            {
                return;
            }

            // Euclidean distance between tile indices: tiles (0,0) and (3,4) are 5 apart and pass
            // a WarehouseRange of 5.
            float structureInstanceDistance = Vector2Int.Distance(
                structureContent.GetStructureInstance().LogisticPoint.TilePosIndex,
                RequestReceiverForFilteringTasks.LogisticPoint.TilePosIndex);

            if (structureInstanceDistance <= Defaults.Data.WarehouseRange)
            {
                // Road commands reach the model one frame later through the coroutine.
                if (structureContent.GetBuildableArchetype() is PCLogisticRoad)
                {
                    AssignOrDisposeRoadConstructionCommandToModelDelayed(structureContent);
                    return;
                }
                StorageTasksModel.AssignConstructionCommandToModel(structureContent);
            }
        }

        public void AssignOrDisposeRoadConstructionCommandToModelDelayed(PCStructureContent structureContent, bool isDispose = false)
        {
            //DELAYED TO WAIT FOR STRUCTURE INSTANCE FOR ROAD CONSTRUCTION COMMAND CREATION
            CoroutineManager.CreateCoroutine(AssignOrDisposeRoadConstructionCommandToModel(structureContent, isDispose));
        }

        public IEnumerator AssignOrDisposeRoadConstructionCommandToModel(PCStructureContent structureContent, bool isDispose = false)
        {
            //CHECKING SHOULD BE DELAYED TO WAIT FOR TILE TO HAVE A STRUCTURE
            yield return null;
            // isDispose false adds the road command to the model; true removes it.
            if (isDispose == false)
            {
                StorageTasksModel.AssignRoadConstructionCommandToModel(structureContent);
            }
            else
            {
                StorageTasksModel.RemoveRoadConstructionCommandFromModel(structureContent);
            }
        }
        
        /// <summary>
        /// Roads are removed through the same one-frame delay used for adding them; other commands
        /// leave the model immediately.
        /// </summary>
        private void RemoveStructureInstance(PCStructureContent structureContent)
        {
            // Dropped from tracking whatever its distance from the shown storage.
            StructureInstancesWithConstructionCommand.Remove(structureContent);

            if (structureContent.GetBuildableArchetype() is PCLogisticRoad)
            {
                AssignOrDisposeRoadConstructionCommandToModelDelayed(structureContent, true);
                return;
            }
            
            StorageTasksModel.RemoveConstructionCommandFromModel(structureContent);
        }
        
        private void OnConstructionCommandCreated(PCConstructionCommand constructionCommand)
        {
            TryAddStructureInstanceFromContent(constructionCommand);
        }

        private void OnConstructionCommandDisposed(PCConstructionCommand constructionCommand)
        {
            RemoveStructureInstance(constructionCommand);

            // When the shown storage's own command is disposed, its receiver is resolved again
            // from the building's current active function.
            if (constructionCommand.GetStructureInstance() == CurrentStorageStructureInstance &&
                CurrentStorageStructureInstance != null && IsShown)
            {
                RequestReceiverForFilteringTasks = GetRequestHandlerProvider(CurrentStorageStructureInstance);
            }
        }
        
        private void OnDeconstructionCommandCreated(PCDeconstructionCommand deconstructionCommand)
        {
            TryAddStructureInstanceFromContent(deconstructionCommand);
        }

        private void OnDeconstructionCommandDisposed(PCDeconstructionCommand deconstructionCommand)
        {
            RemoveStructureInstance(deconstructionCommand);
        }
        
        /// <summary>
        /// Requests held by an executor skip the candidate stage, and one is tracked only if the
        /// model has a list for its type.
        /// </summary>
        private void AddToListByExecutor(PCLogisticRequestExecutor executor)
        {
            PCLogisticRequest request = executor.RequestExecuteCommand.GetRequest();
            if (!AddRequestToProperListInModel(request))
            {
                return;
            }
            AddRequestToList(request, StorageRequestsList);
        }

        private void CheckReceiverAndAddUnassignedRequest(PCLogisticRequestModel requestModel)
        {
            // Runs once per candidate: the candidate and its subscription are dropped before any
            // checks are made.
            RemoveRequestCandidate(requestModel);
            
            requestModel.EventLogisticRequestReadyToAssign -= CheckReceiverAndAddUnassignedRequest;

            PCLogisticRequest request = requestModel.Request;
            
            // The request must lie within WarehouseRange. In addition, either the receiver must be
            // among those GetAvailableReceiversForTile returns for the provider's tile, or the
            // ScavengerSwimming_Node perk must be unlocked.
            bool isAvailableReceiver = 
                ScavengersRequestManager.GetAvailableReceiversForTile(request.GetProvider().LogisticPoint.Tile,
                    false, false).Contains(RequestReceiverForFilteringTasks);

            bool isInStorageRange = request.IsInRangeWithReceiver(RequestReceiverForFilteringTasks, Defaults.Data.WarehouseRange);

            bool investmentUnlocked = TechTreeManager.IsPerkUnlocked("ScavengerSwimming_Node");
           
            if (isInStorageRange && (isAvailableReceiver || investmentUnlocked))
            {
                if (AddRequestToProperListInModel(request))
                {
                    AddRequestToList(request, StorageRequestsList);
                }
            }
        }

        /// <summary>
        /// Routes a request to the model list for its type and returns whether it was accepted. A
        /// resource request is accepted only when its provider is a
        /// PCResourceStructureInstanceManager whose building's active function implements
        /// IPCBuildingFunctionModuleProductionProvider; any other request type is rejected.
        /// </summary>
        private bool AddRequestToProperListInModel(PCLogisticRequest request)
        {
            if (request is PCLogisticRequestScavenge scavengeRequest)
            {
                StorageTasksModel.AssignScavengeRequestsToModel(scavengeRequest);
                return true;
            }

            if (request is PCLogisticRequestResource resourceRequest)
            {
                var providerInstance = request.GetProvider() as PCResourceStructureInstanceManager;

                if (!providerInstance)
                {
                    return false;
                }

                var building = providerInstance.LogisticPoint.StructureInstance.BuildingInstance;

                if (!building)
                {
                    return false;
                }

                if (building.ActiveFunction is not IPCBuildingFunctionModuleProductionProvider)
                {
                    return false;
                }
                
                StorageTasksModel.AssignStockpileResourceToModel(resourceRequest);
                return true;
            }

            if (request is PCLogisticRequestExplore explorationRequest)
            {
                StorageTasksModel.AssignExploreRequestsToModel(explorationRequest);
                return true;
            }
            
            if (request is PCLogisticRequestEvent eventPickupRequest)
            {
                StorageTasksModel.AssignEventRequestsToModel(eventPickupRequest);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Repeats of the same request are ignored. The handler is attached before SetRequest so
        /// that a ready event raised during SetRequest still reaches it.
        /// </summary>
        private void AddRequestCandidate(PCLogisticRequest request)
        {
            if (RequestsCandidatesList.FindIndex(e => e.Request == request) >= 0)
            {
                return;
            }
            PCLogisticRequestModel requestModel = new PCLogisticRequestModel();
            RequestsCandidatesList.Add(requestModel);
            
            requestModel.EventLogisticRequestReadyToAssign += CheckReceiverAndAddUnassignedRequest;
            requestModel.SetRequest(request);
        }
        
        private void RemoveRequestCandidate(PCLogisticRequestModel requestModel)
        {
            int index = RequestsCandidatesList.FindIndex(e => e == requestModel);
            if (index < 0)
            {
                return;
            }
            RequestsCandidatesList.RemoveAt(index);
        }
        
        /// <summary>
        /// Removing and then adding the dispose handler keeps one subscription per request; the
        /// list itself rejects repeats.
        /// </summary>
        private void AddRequestToList(PCLogisticRequest request, List<PCLogisticRequest> requestList)
        {
            if (requestList.FindIndex(e => e == request) >= 0)
            {
                return;
            }
            
            request.EventRequestDisposed -= RemoveRequest;
            request.EventRequestDisposed += RemoveRequest;

            requestList.Add(request);
        }

        /// <summary>
        /// Only requests in StorageRequestsList are taken out of the model; the type branches
        /// mirror AddRequestToProperListInModel.
        /// </summary>
        private void RemoveRequest(PCLogisticRequest request)
        {
            int index = StorageRequestsList.FindIndex(e => e == request);

            if (index < 0)
            {
                return;
            }

            StorageRequestsList.RemoveAt(index);

            if (request is PCLogisticRequestScavenge scavengeRequest)
            {
                StorageTasksModel.RemoveScavengeRequestsFromModel(scavengeRequest);
                return;
            }

            if (request is PCLogisticRequestExplore explorationRequest)
            {
                StorageTasksModel.RemoveExploreRequestsFromModel(explorationRequest);
                return;
            }
            
            if (request is PCLogisticRequestResource resourceRequest)
            {
                StorageTasksModel.RemoveStockpileResourceFromModel(resourceRequest);
                return;
            }

            if (request is PCLogisticRequestEvent eventRequest)
            {
                StorageTasksModel.RemoveEventRequestsFromModel(eventRequest);
                return;
            }
        }

        /// <summary>
        /// Removes the first tracked request held by that executor.
        /// </summary>
        private void RemoveRequestByExecutor(PCLogisticRequestExecutor executor)
        {
            int index = StorageRequestsList.FindIndex(e => e.Executor == executor);
            if (index < 0)
            {
                return;
            }

            RemoveRequest(StorageRequestsList[index]);
        }

        /// <summary>
        /// Focuses the camera on the tile's structure; a tile without a structure is focused only
        /// for explore requests, through their exploration point.
        /// </summary>
        public static void FocusTile(PCTerrainGridTile tile, PCLogisticRequest request = null)
        {
            if (!tile.TryGetStructure(out PCStructureInstance structureInstance))
            {
                if (request is PCLogisticRequestExplore)
                {
                    PCTerrainGridController.Instance.RequestFocusOnExplorationPoint(request.GetProvider().LogisticPoint as PCLogisticExplorationPoint);
                }
                return;
            }

            PCTerrainGridController.Instance.RequestFocusOnStructureInstance(structureInstance, true);
        }
        
        public static void FocusStructureInstance(PCStructureInstance structureInstance)
        {
            if (!structureInstance)
            {
                return;
            }
            PCTerrainGridController.Instance.RequestFocusOnStructureInstance(structureInstance, true);
        }

        /// <summary>
        /// Only deposit groups that currently have a flag in WorldViewController are focused and
        /// selected.
        /// </summary>
        public void FocusDepositGroupFlag(IDepositGroup depositGroup)
        {
            if (depositGroup == null)
            {
                return;
            }
            
            if (WorldViewController.ActiveDepositGroupFlags.ContainsKey(depositGroup))
            {
                Transform groupFlag = WorldViewController.ActiveDepositGroupFlags[depositGroup].transform;
                PCTerrainGridController.Instance.RequestFocusOnTransform(groupFlag);
                DepositGroupSelectionController.SelectDepositGroup(depositGroup);
            }
        }

        /// <summary>
        /// taskGroup is cast directly, so callers pass the numeric value of EActiveTaskGroup.
        /// </summary>
        public void ChangeTaskType(int taskGroup)
        {
            StorageTasksModel.ActiveTaskGroup = (PCStorageTasksModel.EActiveTaskGroup) taskGroup;
        }

        /// <summary>
        /// Returns null for a null storage, or when the building's active function provides no
        /// request handler.
        /// </summary>
        private PCLogisticRequestReceiver GetRequestHandlerProvider(PCStructureInstance storageInstance)
        {
            if (storageInstance == null)
            {
                return null;
            }
            IPCBuildingFunctionModuleRequestHandlerProvider requestHandlerProvider =
                storageInstance.BuildingInstance.ActiveFunction as IPCBuildingFunctionModuleRequestHandlerProvider;
            
            if (requestHandlerProvider == null)
            {
                return null;
            }

            return requestHandlerProvider.RequestHandler.GetLogisticRequestReceiver();
        }

        /// <summary>
        /// Cycles through the storage buildings with wrap-around. With 3 buildings and the current
        /// one at index 2, step 1 gives 3, which becomes 0; at index 0, step -1 gives the last one.
        /// An overshoot goes to the first or last building rather than by remainder, so step 2 from
        /// index 1 of 3 gives 0.
        /// </summary>
        public void SetNextStorageInstance(int step)
        {
            var storageBuildings = BuildingManager.GetState().CreatedStructures.StorageBuildingInstances.ToList();

            if (storageBuildings.Count <= 0)
            {
                return;
            }
            
            int currentIndex =
                storageBuildings.FindIndex(b => b == CurrentStorageStructureInstance.BuildingInstance);

            // Nothing happens when the shown storage is not in the storage building list.
            if (currentIndex < 0)
            {
                return;
            }

            PCStructureInstance structureInstance;
            
            if (currentIndex + step < 0)
            {
                structureInstance = storageBuildings[storageBuildings.Count - 1].ProvideStructureInstance;
            }
            else if (currentIndex + step >= storageBuildings.Count)
            {
                structureInstance = storageBuildings[0].ProvideStructureInstance;
            }
            else
            {
                structureInstance = storageBuildings[currentIndex + step].ProvideStructureInstance;
            }

            ShowTasksForStorageInstance(structureInstance);
            FocusStructureInstance(structureInstance);
        }

        /// <summary>
        /// Removes every subscription made in Initialize and Show and drops the held references;
        /// OnDestroy calls this too.
        /// </summary>
        public override void Uninstall()
        {
            if (BuildingManager != null)
            {
                PCBuildingManagerState buildingManagerState = BuildingManager.GetState();
                if (buildingManagerState != null)
                {
                    buildingManagerState.EventConstructionCommandCreated -= OnConstructionCommandCreated;
                    buildingManagerState.EventConstructionCommandDisposed -= OnConstructionCommandDisposed;
                    buildingManagerState.EventDeconstructionCommandCreated -= OnDeconstructionCommandCreated;
                    buildingManagerState.EventDeconstructionCommandDisposed -= OnDeconstructionCommandDisposed;
                }
            }
            
            if (SelectionController != null)
            {
                SelectionController.StructureSelectedEvent -= RefreshIfDifferentBuilding;
            }
            
            UnbindFromDynamicEvents();

            ClearAllRequests();

            StorageTasksModel = null;

            StorageRequestsList = null;
            UIController = null;
            CategoryToggles = null;
            StructureInstancesWithConstructionCommand = null;
            RequestsCandidatesList = null;
            StorageRequestsList = null;
            ToggleView = null;
            CurrentStorageStructureInstance = null;

            base.Uninstall();
        }

        protected override void OnDestroy()
        {
            Uninstall();
            base.OnDestroy();
        }

        public override void OnEnable()
        {
            base.OnEnable();
            
            // Sets LockMouseRightEdgeCameraMove on the main RTS camera while the panel is enabled;
            // OnDisable clears it.
            SelectionController.Get_Main_RTS_Camera.LockMouseRightEdgeCameraMove = true;
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            
            // During reload or quit the camera flag is left unchanged.
            if (PCGameController.gameReloadingOrQuitting)
            {
                return;
            }
            
            SelectionController.Get_Main_RTS_Camera.LockMouseRightEdgeCameraMove = false;
        }

        /// <summary>
        /// Opens the tasks of the receiver closest to the selected building, or planned building,
        /// and selects the task group that fits it.
        /// </summary>
        public void ShowTaskViewForStructureInstance()
        {
            PCWorldViewBase worldViewBase = SelectionController.SelectedViewBase;

            if (!worldViewBase)
            {
                return;
            }

            PCStructureInstance structureInstance = worldViewBase.GetAsStructureInstance();

            if (!structureInstance || !structureInstance.IsOrWillBeBuilding())
            {
                return;
            }

            var resourceManager = ResourceRequestManager as PCResourceRequestManager;
            
            PCLogisticRequestReceiver closestWarehouse =
                resourceManager.GetClosestReceiverForLogisticPoint(structureInstance.LogisticPoint.Tile);

            if (!closestWarehouse)
            {
                return;
            }
            
            ShowTasksForStorageInstance(closestWarehouse.LogisticPoint.StructureInstance);

            // 0 when the structure has a construction or deconstruction command, otherwise 2. The
            // category toggles are in reverse order, so 0 turns on CategoryToggles[2] and 2 turns
            // on CategoryToggles[0].
            int taskType = structureInstance.IsAnyConstructionOrDeconstructionCommand() ? 0 : 2;
            
            ChangeTaskType(taskType);
            CategoryToggles[2 - taskType].isOn = true;
        }
    }
}
