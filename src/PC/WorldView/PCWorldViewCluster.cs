/*
 * Drives the world-map marker for one cluster and places it at the average visual position of the
 * cluster's joinable buildings. It shows root billboards for timed game events, for quest location
 * conditions and for the idle citizen count. Initialize must run first: it subscribes to cluster
 * and registry events, creates both billboard sets and registers this view with the controller.
 * Registration callbacks keep a list of events and a dictionary of quest conditions, and their
 * counts decide whether a marker shows a number or one detailed entry. Dragging the citizen
 * billboard draws a transfer line and highlights a target cluster, and dropping asks the
 * controller to show a transfer.
 */
using Sirenix.OdinInspector;
using System;
using System.Collections.Generic;
using UnityEngine;
using Zenject;
using VM;
using TMPro;
using System.Linq;
using PC.Quests;
using static PC.Quests.PCQuestsLocationController;
using PC.GameEvents;
using Sirenix.Serialization;
using PC.Extensions;
using PC.TerrainGrid;

namespace PC.WorldView
{
    public class PCWorldViewCluster : SerializedMonoBehaviour
    {
        /// <summary>
        /// Assigned by Initialize. Every registry and selection handler compares the incoming
        /// cluster against it by reference and ignores callbacks meant for other clusters.
        /// </summary>
        [field: SerializeField]
        public PCCluster Cluster { get; private set; }

        /// <summary>
        /// Holds both the timed event marker and the citizen transfer billboard, each as a Root
        /// billboard on this transform. Removal tells them apart by icon.
        /// </summary>
        [SerializeField] private PCBillboards QuestEventBillboards;
        /// <summary>
        /// Last data returned for the event marker. HideEventBillboard unsubscribes its click
        /// handler, so it relies on ShowEventBillboard having set this first.
        /// </summary>
        [SerializeField] private PCBillboardData QuestEventBillboardsData;
        
        public float BillboardsSpace = 150;

        /// <summary>
        /// Event instances registered for this cluster, in arrival order. The first one feeds the
        /// fill, the click and the single-marker tooltip. From two entries upward, the count
        /// becomes the label.
        /// </summary>
        List<PCGameEventInstance> EventInstancesForMarkersList = new List<PCGameEventInstance>();

        PCClusterController ClusterController;

        [Inject] private PCTerrainGridSelectionController GridSelectionController;
        [Inject] private PCClusterManager ClusterManager;
        [Inject] private PCTerrainGridManager TerrainGridManager;
        [Inject] private PCWorldViewController WorldViewController;
        [Inject] private PCBuildingManager BuildingManager;
        [Inject] private PCGameEventsManager GameEventsManager;
        [Inject] private PCQuestManager QuestManager;

        /// <summary>
        /// Quest conditions registered for this cluster, keyed by condition ID. Each entry keeps
        /// the quest and marker type, so the marker can be rebuilt after another condition is
        /// removed.
        /// </summary>
        Dictionary<string, Tuple<PCQuest, MarkerType>> QuestConditionsForMarkersDictionary = new Dictionary<string, Tuple<PCQuest, MarkerType>>();

        /// <summary>
        /// The cluster under the cursor during a transfer drag, special-selected as the drop
        /// target. It is null when there is no valid target.
        /// </summary>
        PCCluster DragOverCluster;

        /// <summary>
        /// Line from this marker to the cursor while dragging. It is created on the first drag
        /// frame away from the marker and cleared by NotifyUnsetAsCurrentlyManaged.
        /// </summary>
        public PCLineVisualisation TransferLine;

        /// <summary>
        /// Second billboard set, parented to a child object so that quest markers are added, hidden
        /// and refreshed separately from QuestEventBillboards.
        /// </summary>
        PCBillboards QuestConditionsBillboards;
        PCBillboardData QuestConditionsBillboardsData;

        /// <summary>
        /// Every subscription here uses += without a check, so calling this more than once adds
        /// each handler again.
        /// </summary>
        public void Initialize(PCClusterController clusterController, PCCluster cluster)
        {
            ClusterController = clusterController;
            Cluster = cluster;
            Cluster.EventNonSerializedClusterSelected += OnClusterSelected;
            Cluster.EventNonSerializedClusterDeselected += OnClusterDeselected;
            Cluster.EventNonSerializedClusterSpecialSelected += OnClusterSpecialSelected;
            Cluster.EventNonSerializedClusterSpecialDeselected += OnClusterSpecialDeselected;
            Cluster.EventNonSerializedClusterDisposed += OnClusterDisposed;
            // Places the marker before any billboard exists. ShowClusterBillboard calls it again
            // later.
            CalculatePosition();

            GameEventsManager.GetState().TimeoutsController.EventNonSerializedClusterLocationTargetRegistered += ShowEventBillboard;
            GameEventsManager.GetState().TimeoutsController.EventNonSerializedClusterLocationTargetUnregistered+= HideEventBillboard;

            QuestManager.GetState().LocationController.EventNonSerializedClusterLocationTargetRegistered += ShowQuestBillboard;
            QuestManager.GetState().LocationController.EventNonSerializedClusterLocationTargetUnregistered += HideQuestBillboard;

            QuestEventBillboards = new PCBillboards();
            QuestEventBillboards.Initialize(WorldViewController, transform, 1f, 1f);

            // The child is reset to local zero so that quest billboards share the marker's
            // position.
            var questBillboardsGO = new GameObject("QuestBillboards");
            questBillboardsGO.SetParent(transform);
            questBillboardsGO.transform.localPosition = Vector3.zero;

            QuestConditionsBillboards = new PCBillboards();
            QuestConditionsBillboards.Initialize(WorldViewController, questBillboardsGO.transform, 1f, 1f);

            // Registers this view with the controller. OnClusterDisposed removes it again.
            ClusterController.CurrentClustersWorldViewList.Add(this);
        }

        /// <summary>
        /// Adds the event if it is new, then refreshes the Root billboard for the event icon. With
        /// two or more events it shows the count. With one it shows no text and sets up fill, click
        /// and tooltip. Example: a second event turns the blank marker into one labelled 2.
        /// </summary>
        void ShowEventBillboard(PCGameEventInstance eventInstance, PCCluster clusterInstance)
        {
            if (clusterInstance != Cluster)
                return;

            if (!EventInstancesForMarkersList.Contains(eventInstance))
                EventInstancesForMarkersList.Add(eventInstance);
            
            if (EventInstancesForMarkersList.Count > 1)
            {
                QuestEventBillboardsData = QuestEventBillboards.AddOrRefreshBillboard(EBillboardType.Root, (EventInstancesForMarkersList.Count).ToString(),
                    TerrainGridManager.PointOfInterestQuestIcon, new Color(0.79607844f, 0.5058824f, 0.2901961f));
            }
            else
            {
                QuestEventBillboardsData = QuestEventBillboards.AddOrRefreshBillboard(EBillboardType.Root, "",
                    TerrainGridManager.PointOfInterestQuestIcon, new Color(0.79607844f, 0.5058824f, 0.2901961f));

                // The cast yields null for other data types, and the marker then keeps no fill,
                // click or tooltip.
                PCRootBillboardData factorBillboard = QuestEventBillboardsData as PCRootBillboardData;

                if (factorBillboard == null)
                    return;

                // Percent seeds the fill at once. RefreshQuestBillboardFill supplies the values
                // after that.
                var timeBasedEvent = GameEventsManager.GetState().TimeoutsController.GetTickBasedEventByEventInstance(eventInstance);

                factorBillboard.Updatable = true;
                factorBillboard.AdditionalHorizontalOffset = 0f;
                factorBillboard.OuterFillerValue = timeBasedEvent.Percent;
                factorBillboard.OuterFillerFunc = RefreshQuestBillboardFill;
                factorBillboard.EventBillboardClicked += CallEventOnBillboardClick;

                factorBillboard.SetBillboardTooltip(LocalizationStaticKeys.TOOLTIPDESCRIPTIONS_BillboardTooltip_EventName.GetTranslationFromId(),
                LocalizationStaticKeys.TOOLTIPDESCRIPTIONS_BillboardTooltip_EventDescription.GetTranslationFromId());
            }
        }

        /// <summary>
        /// Fill callback for the event marker. It reads the timeout progress of the first listed
        /// event and returns 1 when no tick-based event is found for it.
        /// </summary>
        private float RefreshQuestBillboardFill()
        {
            var timeBasedEvent = GameEventsManager.GetState().TimeoutsController.GetTickBasedEventByEventInstance(EventInstancesForMarkersList.First());

            if (!timeBasedEvent)
            {
                return 1;
            }

            return timeBasedEvent.Percent;
        }

        /// <summary>
        /// A click starts the timeout event of the first listed instance. With an empty list it
        /// does nothing.
        /// </summary>
        void CallEventOnBillboardClick()
        {
            if (EventInstancesForMarkersList.Any())
            {
                GameEventsManager.GetState().TimeoutsController.StartTimeoutEvent(EventInstancesForMarkersList.First());
            }
        }

        /// <summary>
        /// Game event listener method that handles hiding markers and refreshing the billborad
        /// </summary>
        /// <param name="eventInstance"></param>
        /// <param name="clusterInstance"></param>
        void HideEventBillboard(PCGameEventInstance eventInstance, PCCluster clusterInstance)
        {
            if (clusterInstance != Cluster)
                return;

            // Detaches the click handler before the billboard is removed. OnEventBillboardRemoved
            // then rebuilds the marker if other events remain.
            QuestEventBillboardsData.EventBillboardClicked -= CallEventOnBillboardClick;
            QuestEventBillboards.RemoveBillboard(EBillboardType.Root, TerrainGridManager.PointOfInterestQuestIcon);

            OnEventBillboardRemoved(eventInstance, clusterInstance);
        }

        /// <summary>
        /// Removes the ended event and, if any remain, runs ShowEventBillboard again with the first
        /// one, so the label or single detailed marker matches the new count. Example: three events
        /// with one removed leave a marker labelled 2.
        /// </summary>
        private void OnEventBillboardRemoved(PCGameEventInstance eventInstance, PCCluster clusterInstance)
        {
            if (EventInstancesForMarkersList.Any())
            {
                EventInstancesForMarkersList.Remove(eventInstance);
            }

            if (EventInstancesForMarkersList.Any())
            {
                ShowEventBillboard(EventInstancesForMarkersList.First(), clusterInstance);
            }
        }

        /// <summary>
        /// Records the condition and shows the icon for the given marker type, taken from the
        /// latest call. With two or more conditions the billboard carries the count. With one it
        /// gets the click handler and a tooltip built from the quest's condition description.
        /// </summary>
        void ShowQuestBillboard(string questConditionID, PCCluster cluster, MarkerType markerType, PCQuest quest)
        {
            if (cluster != Cluster)
                return;

            //Does this cluster already have the questConditionId registered?
            if (!QuestConditionsForMarkersDictionary.ContainsKey(questConditionID))
            {
                // A repeated registration keeps the quest and marker type that were stored first.
                QuestConditionsForMarkersDictionary[questConditionID] = new Tuple<PCQuest, MarkerType>(quest, markerType);
            }

            //Retrieve the Icon
            var markertypeIcon = TerrainGridManager.BillboardIconsCollection.GetQuestMarkerIconBasedOnMarkerType(markerType);

            if (QuestConditionsForMarkersDictionary.Count > 1)
            {
                
            QuestConditionsBillboardsData = QuestConditionsBillboards.AddOrRefreshBillboard(EBillboardType.Root, (QuestConditionsForMarkersDictionary.Count).ToString(),
                  markertypeIcon, new Color(0.79607844f, 0.5058824f, 0.2901961f));
            }
            else
            {
                QuestConditionsBillboardsData = QuestConditionsBillboards.AddOrRefreshBillboard(EBillboardType.Root, "",
                    markertypeIcon, new Color(0.79607844f, 0.5058824f, 0.2901961f));

                PCRootBillboardData factorBillboard = QuestConditionsBillboardsData as PCRootBillboardData;

                if (factorBillboard == null)
                    return;

                // Offset of 4, against 0 for the event marker, whose Root billboard sits at the
                // same cluster position.
                factorBillboard.AdditionalHorizontalOffset = 4f;
                factorBillboard.EventBillboardClicked += CallOnQuestBillboardClick;

                // The condition ID is expected to start with the quest asset ID, and that prefix's
                // length is cut off before matching the success conditions. Example: asset ID Q12
                // with condition ID Q12c3 looks up c3.
                var condition = quest.Asset.SuccessConditionDescriptions.FirstOrDefault(c => c.Id.Equals(questConditionID.Substring( quest.Asset.Data.ID.Length ) ));

                if (condition != null)
                {
                    factorBillboard.SetBillboardTooltip(quest.Name, quest.GetConditionDescriptionText(condition));
                }
                else
                {
                    // A missing match is only logged, and the marker stays without a tooltip.
                    Debug.LogError("Condition not found - questConditionID: " + questConditionID);
                }
            }
        }

        /// <summary>
        /// PCQuest event listener method that handles hiding markers and refreshing the billborad
        /// </summary>
        /// <param name="questConditionID"></param>
        /// <param name="cluster"></param>
        void HideQuestBillboard(string questConditionID, PCCluster cluster)
        {
            if (cluster != Cluster)
                return;

            // Hides the current quest billboard data itself rather than removing by icon, then
            // rebuilds from the remaining conditions.
            QuestConditionsBillboardsData.EventBillboardClicked -= CallOnQuestBillboardClick;
            QuestConditionsBillboards.HideBillboard(QuestConditionsBillboardsData);

            OnQuestBillboardRemoved(questConditionID, cluster);
        }
        
        /// <summary>
        /// Removes the condition, then shows the first remaining entry in the dictionary's
        /// enumeration order. The break allows exactly one call. With nothing left, nothing is
        /// shown.
        /// </summary>
        private void OnQuestBillboardRemoved(string questConditionID, PCCluster cluster)
        {
            QuestConditionsForMarkersDictionary.Remove(questConditionID);

            foreach (var marker in QuestConditionsForMarkersDictionary)
            {
                ShowQuestBillboard(marker.Key, cluster, marker.Value.Item2, marker.Value.Item1);
                break;
            }
        }

        public void CallOnQuestBillboardClick()
        {
        }

        /// <summary>
        /// Unsubscribing before subscribing keeps exactly one idle-count handler across repeated
        /// calls. The method then repositions the marker and draws the citizen billboard.
        /// </summary>
        public void ShowClusterBillboard()
        {
            Cluster.ClusterCitizenManager.EventIdleCitizenCountChanged -= RefreshCitizensCountBillboard;
            Cluster.ClusterCitizenManager.EventIdleCitizenCountChanged += RefreshCitizensCountBillboard;

            CalculatePosition();
            RefreshCitizensCountBillboard();
        }

        /// <summary>
        /// Removes only the billboard with the transfer icon, so an event marker in the same set
        /// stays.
        /// </summary>
        public void HideClusterBillboard()
        {
            Cluster.ClusterCitizenManager.EventIdleCitizenCountChanged -= RefreshCitizensCountBillboard;
            QuestEventBillboards.RemoveBillboard(EBillboardType.Root, ClusterController.ClusterTransferIcon);
        }

        /// <summary>
        /// Shows the count from GetCitizenCount(true) in the cluster's swatch colour. The drag
        /// callbacks are assigned with =, so repeated refreshes replace them rather than stacking
        /// them.
        /// </summary>
        void RefreshCitizensCountBillboard()
        {
            var citizenCount = Cluster.ClusterCitizenManager.GetCitizenCount(true);
            var transferBillboard = QuestEventBillboards.AddOrRefreshBillboard(EBillboardType.Root, citizenCount.ToString(), ClusterController.ClusterTransferIcon, TerrainGridManager.ColorSwatches[Cluster.ColorIndex].Color);
            transferBillboard.DragAndDropVisualization = true;
            transferBillboard.EventBillboardHoverChanged = OnTransferBillboardHoverChanged;
            transferBillboard.EventBillboardDrag = OnTransferBillboardDrag;
            transferBillboard.EventBillboardEndDrag = OnTransferBillboardEndDrag;
            transferBillboard.EventBillboardCancelDrag = OnTransferBillboardCancelDrag;
        }

        void OnTransferBillboardHoverChanged(bool hovered)
        {
            if (hovered)
            {
                GridSelectionController.UIController.ShowDefaultTooltip("Citizen Transfer", "", "", "Drag to transfer citizens from District " + Cluster.GetClusterName());
            }
            else
            {
                GridSelectionController.UIController.HideDefaultTooltip();
            }
        }

        /// <summary>
        /// Runs on each drag frame. It updates the line end to the cursor on the ground, resolves
        /// the cluster under the target tile, and changes highlight and tooltip only when that
        /// cluster changes.
        /// </summary>
        void OnTransferBillboardDrag()
        {

            //First frame
            if (TransferLine == null && !transform.position.IsAlmostEqual(GridSelectionController.TargetTile.CenterPosition))
            {
                TransferLine = new PCLineVisualisation();
                TransferLine.Start = transform.position;
                TransferLine.Color = TerrainGridManager.ColorSwatches[Cluster.ColorIndex].Color;
                ClusterController.SetCurrentlyManagedCluster(this);
            }

            if (TransferLine != null)
            {
                TransferLine.End = GridSelectionController.Get_Main_RTS_Camera.CursorGroundPos();
            }

            PCCluster dragOverCluster = ClusterManager.GetClusterWithTileInRange(GridSelectionController.TargetTile);

            // A cluster in another region is a valid target only when both regions have a finished
            // pier whose logistic tile lies in them. Otherwise the target is discarded.
            if (dragOverCluster != null && !dragOverCluster.CenterTile.IsOnAvailableRegion(Cluster.CenterTile))
            {
                if (!BuildingManager.GetState().CreatedStructures.Piers.Any(p => !p.RootFunction.BuildingInstance.IsDuringConstruction && p.RootFunction.BuildingInstance.LogisticPoint.Tile.IsOnAvailableRegion(Cluster.CenterTile))
                || !BuildingManager.GetState().CreatedStructures.Piers.Any(p => !p.RootFunction.BuildingInstance.IsDuringConstruction && p.RootFunction.BuildingInstance.LogisticPoint.Tile.IsOnAvailableRegion(dragOverCluster.CenterTile)))
                {
                    dragOverCluster = null;
                }
            }

            // Hovering the source cluster clears any highlighted target and stops, so a transfer
            // never targets its own cluster.
            if (dragOverCluster == Cluster)
            {
                if (DragOverCluster != null)
                {
                    DragOverCluster.SpecialDeselectCluster();
                    GridSelectionController.UIController.HideDefaultTooltip();
                    VMFixedTooltipController.Get().ToggleBlockSpecialTooltips(true);
                    DragOverCluster = null;
                }
                return;
            }

            if (DragOverCluster)
            {
                // Staying over the same target returns early, so selection and tooltip are not
                // redone every frame.
                if (DragOverCluster == dragOverCluster)
                    return;

                DragOverCluster.SpecialDeselectCluster();

                // Moving onto no valid target hides the tooltip and blocks special tooltips again.
                if (dragOverCluster == null)
                {
                    GridSelectionController.UIController.HideDefaultTooltip();
                    VMFixedTooltipController.Get().ToggleBlockSpecialTooltips(true);
                }
            }

            // Any change of target, including to null, marks the controller's colour-index display
            // for a refresh.
            if (DragOverCluster != dragOverCluster)
            {
                DragOverCluster = dragOverCluster;
                ClusterController.MarkToRefreshClustersAvailableToDisplayByColorIndex();
            }

            if (DragOverCluster)
            {
                DragOverCluster.SpecialSelectCluster();
                VMFixedTooltipController.Get().ToggleBlockSpecialTooltips(false);
                GridSelectionController.UIController.ShowDefaultTooltip("Citizen Transfer", "", "", "Drop to transfer citizens to District " + DragOverCluster.GetClusterName());
            }
        }

        /// <summary>
        /// A drop on a valid target deselects it and asks the controller to show the transfer from
        /// this cluster to the target. A drop elsewhere releases this view as the managed cluster.
        /// </summary>
        void OnTransferBillboardEndDrag()
        {
            if (DragOverCluster)
            {
                DragOverCluster.SpecialDeselectCluster();
                ClusterController.InvokeEventShowClusterTransfer(Cluster, DragOverCluster);
                ClusterController.MarkToRefreshClustersAvailableToDisplayByColorIndex();
            }
            else
            {
                UnsetAssCurrentlyManaged();
            }

            DragOverCluster = null;
        }

        /// <summary>
        /// Cancelling always releases the managed state, and it undoes highlighting and tooltips
        /// only if a target was set.
        /// </summary>
        void OnTransferBillboardCancelDrag()
        {
            if (DragOverCluster)
            {
                DragOverCluster.SpecialDeselectCluster();
                GridSelectionController.UIController.HideDefaultTooltip();
                VMFixedTooltipController.Get().ToggleBlockSpecialTooltips(true);
            }

            UnsetAssCurrentlyManaged();
            DragOverCluster = null;
        }

        void InvokeEventToggleClusterDetail()
        {
            ClusterController.InvokeEventToggleClusterDetail(Cluster);
        }

        /// <summary>
        /// Averages the visual positions of buildings whose CanJoinCluster is true. With none, the
        /// marker keeps its previous position. Example: joinable buildings at x 0 and x 10 place it
        /// at x 5.
        /// </summary>
        public void CalculatePosition()
        {
            Vector3 position = Vector3.zero;
            int count = 0;

            foreach (PCBuildingInstance BuildingInstance in Cluster.ClusterBuildingManager.BuildingInstances)
            {
                if (BuildingInstance.CanJoinCluster())
                {
                    position += BuildingInstance.GetStructureInstance().VisualPosition;
                    count++;
                }
            }

            if (count > 0)
            {
                transform.position = position / count;
            }
        }

        /// <summary>
        /// Adds this view once, so repeated selection events create no duplicates in the
        /// controller's list.
        /// </summary>
        void OnClusterSelected(PCCluster cluster)
        {
            if (!ClusterController.SelectedClusters.Contains(this))
            {
                ClusterController.SelectedClusters.Add(this);
            }

            ClusterController.MarkToRefreshClustersAvailableToDisplayByColorIndex();
        }

        void OnClusterDeselected(PCCluster cluster)
        {
            // Deselection also drops the idle-count subscription, so the citizen billboard stops
            // refreshing.
            Cluster.ClusterCitizenManager.EventIdleCitizenCountChanged -= RefreshCitizensCountBillboard;

            ClusterController.SelectedClusters.Remove(this);
            ClusterController.MarkToRefreshClustersAvailableToDisplayByColorIndex();
        }

        void OnClusterSpecialSelected(PCCluster cluster)
        {
            if (!ClusterController.SpecialSelectedClusters.Contains(this))
            {
                ClusterController.SpecialSelectedClusters.Add(this);
            }

            ClusterController.MarkToRefreshClustersAvailableToDisplayByColorIndex();
        }

        void OnClusterSpecialDeselected(PCCluster cluster)
        {
            ClusterController.SpecialSelectedClusters.Remove(this);
            ClusterController.MarkToRefreshClustersAvailableToDisplayByColorIndex();
        }

        /// <summary>
        /// Removes this view from all three controller lists before destroying its game object,
        /// which then runs OnDestroy.
        /// </summary>
        void OnClusterDisposed(PCCluster cluster)
        {
            ClusterController.SpecialSelectedClusters.Remove(this);
            ClusterController.SelectedClusters.Remove(this);

            ClusterController.CurrentClustersWorldViewList.Remove(this);
            ClusterController.MarkToRefreshClustersAvailableToDisplayByColorIndex();
            Destroy(gameObject);
        }

        /// <summary>
        /// Clearing TransferLine lets the next drag create a fresh line.
        /// </summary>
        public void NotifyUnsetAsCurrentlyManaged()
        {
            TransferLine = null;
        }

        /// <summary>
        /// Asks the controller to unset only when this view is the one being managed, leaving
        /// another cluster's managed state untouched.
        /// </summary>
        void UnsetAssCurrentlyManaged()
        {
            if (ClusterController.CurrentlyManagedCluster == this)
            {
                ClusterController.UnsetCurrentlyManagedCluster();
            }
        }

        /// <summary>
        /// Skips unsubscribing when play has stopped or the game is reloading or quitting.
        /// Otherwise it detaches the idle-count handler while the cluster and its citizen manager
        /// still exist, and detaches from both location registries.
        /// </summary>
        void OnDestroy()
        {
            if (!Application.isPlaying || PCGameController.gameReloadingOrQuitting)
                return;

            if (Cluster && Cluster.ClusterCitizenManager)
            {
                Cluster.ClusterCitizenManager.EventIdleCitizenCountChanged -= RefreshCitizensCountBillboard;
            }

            GameEventsManager.GetState().TimeoutsController.EventNonSerializedClusterLocationTargetRegistered -= ShowEventBillboard;
            GameEventsManager.GetState().TimeoutsController.EventNonSerializedClusterLocationTargetUnregistered -= HideEventBillboard;

            QuestManager.GetState().LocationController.EventNonSerializedClusterLocationTargetRegistered -= ShowQuestBillboard;
            QuestManager.GetState().LocationController.EventNonSerializedClusterLocationTargetUnregistered -= HideQuestBillboard;
        }
    }
}
