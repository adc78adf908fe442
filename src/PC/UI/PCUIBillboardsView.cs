/*
 * Draws screen-space billboards that follow world transforms. Each late update it drains the
 * static PCBillboards add/refresh and remove queues and gives every followed transform one pooled
 * PCUIBillboardHandler. It then updates or releases handlers and returns released ones to the free
 * list. When the camera is far enough out, deposit billboards with the same color and reference
 * object are clustered by grid cells. Each cluster shows one root handler at the cluster's average
 * position with a member count, and hides the rest. PCUpdate refreshes the canvas metrics and
 * CanInteractWithBillboards, which RefreshGroups later reads in PCLateUpdate.
 */
using DG.Tweening;
using Newtonsoft.Json;
using PC.TerrainGrid;
using PC.WorldView;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace PC.UI
{
    public class PCUIBillboardsView : PCUIView, IUpdatableWithLateUpdate
    {
        /// <summary>
        /// Maps each followed transform to the single handler that shows all its billboards; this
        /// class adds entries in TryAddOrRefreshBillboards and removes them only in
        /// RemoveInactiveBillboardHandlers.
        /// </summary>
        public Dictionary<Transform, PCUIBillboardHandler> ActiveBillboardHandlers = new Dictionary<Transform, PCUIBillboardHandler>();
        /// <summary>
        /// Reused key list, filled by UpdateActiveBillboardHandlers and consumed by
        /// RemoveInactiveBillboardHandlers in the same late update.
        /// </summary>
        [NonSerialized] private List<Transform> _BillboardTransformsToRemoveHelperList = new List<Transform>();

        public CanvasScaler ParentUICanvasScaler;

        /// <summary>
        /// Template for new handlers: Initialize hides it when it sits under this transform, and
        /// GetFreeOrCreateNewBillboardHandler clones it when the pool is empty.
        /// </summary>
        public PCUIBillboardHandler BillboardHandlerPrefab;
        /// <summary>
        /// Released handlers, already hidden and cleared by ReturnBillboardHandlerToPool; they are
        /// handed out from the front of the list.
        /// </summary>
        public List<PCUIBillboardHandler> FreeBillboardHandlers = new List<PCUIBillboardHandler>();
        [SerializeField] public float FixToViewEdgeMargin = 100;

        [Inject] private LazyInject<PCTerrainGridSelectionController> TerrainGridSelectionController;
        [Inject] private PCDefaults Defaults;

        /// <summary>
        /// Canvas size, half size and scale factor, cached each PCUpdate from the parent canvas
        /// scaler.
        /// </summary>
        [HideInInspector] public Vector2 LastUICanvasScalerSize;
        [HideInInspector] public Vector2 LastUICanvasScalerHalfSize;
        [HideInInspector] public float LastUICanvasScaleFactor;

        /// <summary>
        /// Can interact with billboards and their buttons for getting tooltips, pressing and dragging.
        /// Markes that interaction with billboards is available: 
        /// - mouse is not over some UI
        /// - mouse not highligt or selected any ingame object in TerrainGridSelectionController
        /// - mouse is not moving (the last time camera was moved)
        /// </summary>
        [HideInInspector] public bool CanInteractWithBillboards;

        /// <summary>
        /// The outer key is one color/reference grouping of deposit handlers, and the inner map
        /// goes from cluster cell to Group. While a map is being built, several cells can point at
        /// the same Group; TryCleanupGroupToRecreate then keeps one cell per Group.
        /// </summary>
        public Dictionary<IGrouping<GroupReference, PCUIBillboardHandler>, Dictionary<Vector2Int, Group>> Groups = new Dictionary<IGrouping<GroupReference, PCUIBillboardHandler>, Dictionary<Vector2Int, Group>>();
        public PCUIBillboardDragAndDropVisualization DragAndDropVisualization;

        [Inject(Id = EViewType.DepositGroup)] private LazyInject<IView> DepositGroupFilterView;

        /// <summary>
        /// Camera distance from which billboards are grouped; ShouldShowInGroups multiplies it by
        /// the world rescaler.
        /// </summary>
        [SerializeField] private float DesiredCameraHeightForGroups;
        /// <summary>
        /// Edge of a cluster cell in world units, recomputed in PrepareGroupsToRecreate before any
        /// cell index is taken.
        /// </summary>
        private int ClusterSize = 1;
        /// <summary>
        /// Static, so MarkToRefreshGroups can request a rebuild without an instance;
        /// TryRefreshGroups clears it after acting on it.
        /// </summary>
        private static bool ForceRefreshGroups;
        [SerializeField] public PCUIQuestConditionBillboardController TilesBillboardsController;
        /// <summary>
        /// False for both a null and an empty map; TryRefreshGroups uses it to tell whether groups
        /// are currently applied.
        /// </summary>
        private bool IsAnyGroup => Groups != null && Groups.Count > 0;


        public void Initialize()
        {
            // parent billboard handler prefab and hides it
            if (BillboardHandlerPrefab.transform.parent == transform)
            {
                BillboardHandlerPrefab.HideHandler();
                // Reactivated after HideHandler, so the template object stays active while showing
                // nothing.
                BillboardHandlerPrefab.gameObject.TrySetActive(true);
            }
            
            // hide billboards on Arch test
            if (PCArchTestController.Instance)
            {
                this.Hide();
            }

            if (TilesBillboardsController)
            {
                TilesBillboardsController.Initialize();
            }
        }

        public void PCUpdate()
        {

            LastUICanvasScalerSize = (ParentUICanvasScaler.transform as RectTransform).sizeDelta;
            LastUICanvasScalerHalfSize = LastUICanvasScalerSize * 0.5f;
            // Only the x component of the local scale is taken as the canvas scale factor.
            LastUICanvasScaleFactor = ParentUICanvasScaler.transform.localScale.x;

            // markes that interaction with billboards is available:
            // - mouse is not over some UI
            // - mouse not highligt or selected any ingame object in TerrainGridSelectionController
            // - mouse is not moving (the last time camera was moved)
            CanInteractWithBillboards = !TerrainGridSelectionController.Value.IsBillboardHighlightOrSelectionBlocked() &&
                !RTS_Camera.Instance.IsDuringMouseMove && !RTS_Camera.Instance.IsDuringMouseRotation;
        }

        /// <summary>
        /// Order matters. Queued adds and removes are applied first, then each handler is updated
        /// or released. Released keys are dropped after that loop, and grouping then works on the
        /// surviving handlers. Visibility is fixed last so it sees this frame's group flags.
        /// </summary>
        public void PCLateUpdate()
        {
            TryAddOrRefreshBillboards();
            TryRemoveInvalidBillboards();

            UpdateActiveBillboardHandlers();
            RemoveInactiveBillboardHandlers();

            TryRefreshGroups();
            FixBillboardsVisibilityAfterUpdate();
        }

        /// <summary>
        /// Drains the static add/refresh queue. Entries that are null, disposed or whose followed
        /// transform is gone are skipped, and they are dropped when the queue is cleared.
        /// </summary>
        private void TryAddOrRefreshBillboards()
        {
            if (PCBillboards.BillboardsDataToAddOrRefresh.Count > 0)
            {
                foreach (PCBillboardData billboardData in PCBillboards.BillboardsDataToAddOrRefresh)
                {
                    if (billboardData == null || billboardData.Disposed || !billboardData.TransformToFollow)
                    {
                        continue;
                    }

                    PCUIBillboardHandler targetBillboardHandler = null;
                    bool hasExistingHandlerForThisRule = false;
                    // A stored key whose handler compares equal to null, such as a destroyed Unity
                    // object, is later replaced by index assignment, because Add would throw on
                    // the existing key.
                    if (ActiveBillboardHandlers.TryGetValue(billboardData.TransformToFollow, out targetBillboardHandler) && targetBillboardHandler == null)
                    {
                        hasExistingHandlerForThisRule = true;
                    }

                    // Keeps the handler already mapped to the transform; a handler is taken from
                    // the pool or created only when there is none.
                    void TryCreateHandler()
                    {
                        if (targetBillboardHandler == null)
                        {
                            targetBillboardHandler = GetFreeOrCreateNewBillboardHandler();
                            if (hasExistingHandlerForThisRule)
                            {
                                ActiveBillboardHandlers[billboardData.TransformToFollow] = targetBillboardHandler;
                            }
                            else
                            {
                                ActiveBillboardHandlers.Add(billboardData.TransformToFollow, targetBillboardHandler);
                            }
                        }
                    }

                    void AddOrRefreshBillboard()
                    {
                        // The handler returns the billboard it added or refreshed; registration
                        // unsubscribes first, so refreshing the same data repeatedly keeps a
                        // single drag-and-drop subscription.
                        PCUIBillboard newAddedBillboard = targetBillboardHandler.AddOrRefreshBillboard(billboardData);
                        RegisterToDragAndDropActivated(newAddedBillboard);
                    }

                    TryCreateHandler();
                    AddOrRefreshBillboard();
                }
                // Cleared after the loop rather than inside it, because the list is being
                // enumerated.
                PCBillboards.BillboardsDataToAddOrRefresh.Clear();
            }
        }

        /// <summary>
        /// Drains the static remove queue. The handler is looked up by followed transform first. If
        /// the transform is destroyed or has no live handler, every active handler is scanned for
        /// one that holds the data. Data that no handler holds is ignored.
        /// </summary>
        private void TryRemoveInvalidBillboards()
        {
            if (PCBillboards.BillboardsDataToRemove.Count > 0)
            {
                foreach (PCBillboardData billboardData in PCBillboards.BillboardsDataToRemove)
                {
                    if (billboardData == null)
                    {
                        continue;
                    }

                    PCUIBillboardHandler targetBillboardHandler = null;
                    if (!billboardData.TransformToFollow ||
                        (!ActiveBillboardHandlers.TryGetValue(billboardData.TransformToFollow, out targetBillboardHandler) ||
                        targetBillboardHandler == null))
                    {
                        // For example, data whose followed object was destroyed before removal is
                        // still removed from whichever handler holds it.
                        targetBillboardHandler = ActiveBillboardHandlers.Values.FirstOrDefault(h => h.HasData(billboardData));
                    }

                    if (targetBillboardHandler != null)
                    {
                        targetBillboardHandler.RemoveBillboard(billboardData);
                    }
                }
                PCBillboards.BillboardsDataToRemove.Clear();
            }
        }

        private void UpdateActiveBillboardHandlers()
        {
            List<Transform> billboardTransformsToRemove = _BillboardTransformsToRemoveHelperList;
            // Cleared here, so RemoveInactiveBillboardHandlers only sees keys released in this
            // frame.
            billboardTransformsToRemove.Clear();
            foreach (KeyValuePair<Transform, PCUIBillboardHandler> keyValueTransformToBillboardHandler in ActiveBillboardHandlers)
            {
                PCUIBillboardHandler billboardHandler = keyValueTransformToBillboardHandler.Value;
                if (billboardHandler.CanBeReleased())
                {
                    billboardHandler.HideAndRelease();

                    // Removing the key here would break the running enumeration of
                    // ActiveBillboardHandlers, so the key is only recorded.
                    billboardTransformsToRemove.Add(keyValueTransformToBillboardHandler.Key);
                    UnregisterToDragAndDropActivated(billboardHandler);
                    ReturnBillboardHandlerToPool(billboardHandler);
                }
                else if (billboardHandler.CanUpdate())
                {
                    billboardHandler.OnLateUpdate();
                }
                else
                {
                    // billboard visibility
                    billboardHandler.HideHandler();
                }
            }
        }
        
        /// <summary>
        /// Must follow UpdateActiveBillboardHandlers in the same frame, since the list it reads is
        /// only reset at the start of that method.
        /// </summary>
        private void RemoveInactiveBillboardHandlers()
        {
            foreach (Transform billboardTransformToRemove in _BillboardTransformsToRemoveHelperList)
            {
                ActiveBillboardHandlers.Remove(billboardTransformToRemove);
            }
        }

        /// <summary>
        /// Takes the front entry of the pool if there is one; otherwise it creates a new handler
        /// from the prefab under this transform and initializes it. Pooled handlers are not
        /// initialized again.
        /// </summary>
        private PCUIBillboardHandler GetFreeOrCreateNewBillboardHandler()
        {
            PCUIBillboardHandler billboardHandler = null;

            if (FreeBillboardHandlers.Count > 0)
            {
                billboardHandler = FreeBillboardHandlers[0];
                FreeBillboardHandlers.RemoveAt(0);
            }
            else
            {
                billboardHandler = Factory.Create(BillboardHandlerPrefab, transform);
                billboardHandler.Initialize();
            }
            return billboardHandler;
        }

        /// <summary>
        /// Null is ignored. The handler is hidden and cleared before it joins the free list, so
        /// GetFreeOrCreateNewBillboardHandler can hand it out again without Initialize.
        /// </summary>
        public void ReturnBillboardHandlerToPool(PCUIBillboardHandler billboardHandler)
        {
            if (billboardHandler != null)
            {
                billboardHandler.HideHandler();
                billboardHandler.Clear();
                FreeBillboardHandlers.Add(billboardHandler);
            }
        }
        /// <summary>
        /// Sets a static flag read by TryRefreshGroups. Groups are rebuilt on the next late update
        /// in which grouping is active, and the flag is cleared there or when existing groups are
        /// torn down.
        /// </summary>
        public static void MarkToRefreshGroups()
        {
            ForceRefreshGroups = true;
        }

        private bool ShouldShowInGroups()
        {
            // The negated camera local z serves as distance. Example: DesiredCameraHeightForGroups
            // 50 and rescaler 2 give a threshold of 100, so a local z of -120 shows groups and -80
            // does not.
            return (DesiredCameraHeightForGroups * TerrainGridSelectionController.Value.TerrainGridManager.LegacyWorldRescaler) <= -RTS_Camera.Instance.LastLocalPosition.z;
        }

        /// <summary>
        /// Key used to split deposit billboards: GroupBy compares the struct field by field, so
        /// handlers share a grouping only when both color and reference object are equal.
        /// </summary>
        public struct GroupReference
        {
            public Color ReferenceColor;
            public object ReferenceObject;
            public GroupReference(Color color, object obj)
            {
                ReferenceColor = color;
                ReferenceObject = obj;
            }
        }

        /// <summary>
        /// Scratch list of eligible handlers, refilled on each rebuild.
        /// </summary>
        [JsonIgnore]
        private List<PCUIBillboardHandler> _ValidBillboardsToGroup = new List<PCUIBillboardHandler>();
        /// <summary>
        /// Cell keys collected during cleanup and removed once the enumeration ends.
        /// </summary>
        private List<Vector2Int> _ClenaupPositionsToRemove = new List<Vector2Int>();
        /// <summary>
        /// Builds the cell map for each color group, then computes group centers and collapses
        /// cells that share one Group; RefreshGroups needs both steps done before it reads
        /// CenterPosition.
        /// </summary>
        private void RecreateGroups()
        {
            PrepareGroupsToRecreate();
            TryCleanupAllGroupsToRecreate();
        }
        private void PrepareGroupsToRecreate()
        {
            // Rebuilt from scratch; TryRefreshGroups has already called CleanupGroups to restore
            // the handlers of the previous groups.
            Groups.Clear();
            _ValidBillboardsToGroup.Clear();
            foreach (PCUIBillboardHandler handler in ActiveBillboardHandlers.Values)
            {
                // Only handlers with live data that come from deposits take part; no other
                // billboard is grouped.
                if (handler.RootBillboard.DataIsAlive && handler.IsFromDeposit)
                {
                    _ValidBillboardsToGroup.Add(handler);
                }
            }

            // With no eligible handlers Groups stays empty, so IsAnyGroup is false and the next
            // late update in group view tries the rebuild again.
            if (_ValidBillboardsToGroup.Count <= 0)
            {
                return;
            }

            IEnumerable<IGrouping<GroupReference, PCUIBillboardHandler>> colorGroups = _ValidBillboardsToGroup.GroupBy(a => new GroupReference(a.RootBillboard.BillboardData.PrimaryColor, a.RootBillboard.BillboardData.ReferenceObject));

            // Example: a rescaler of 2 and a BillboardsClusterSize of 15 give cells 30 world units
            // wide.
            ClusterSize = Mathf.RoundToInt(TerrainGridSelectionController.Value.TerrainGridManager.LegacyWorldRescaler * Defaults.BillboardsClusterSize);

            // For each color - divide group
            foreach (IGrouping<GroupReference, PCUIBillboardHandler> grouping in colorGroups)
            {
                PrepareGroupToRecreate(grouping);
            }
        }

        /// <summary>
        /// Incremental clustering. Each handler probes its own cell and four diagonal half-cell
        /// offsets. It joins the first probed non-empty group, otherwise the group on its center
        /// cell, otherwise it starts a new group. Any further probed groups are merged into the one
        /// it joined.
        /// </summary>
        private void PrepareGroupToRecreate(IGrouping<GroupReference, PCUIBillboardHandler> refGroup)
        {
            int clusterSize = ClusterSize;

            Dictionary<Vector2Int, Group> currentGroup = new Dictionary<Vector2Int, Group>();

            foreach (PCUIBillboardHandler billboard in refGroup)
            {
                Vector2Int centerClusterIndex = Vector2Int.zero;
                Group? existingCenterGroup = null;
                Group? existingTargetGroup = null;
                // Cells probed after a target group was found; TryAddGroup merges their groups
                // into the target.
                List<Vector2Int> neighborhoods = new List<Vector2Int>();
                void CreateNeighborhoods()
                {
                    Vector3 position = billboard.TransformToFollow.position;
                    Vector2Int newPos = Vector2Int.zero;
                    for (int x = -1; x <= 1; x++)
                    {
                        for (int y = -1; y <= 1; y++)
                        {
                            // Skips the four edge offsets and keeps the center (0,0) and the four
                            // diagonals, so five cells are probed.
                            if (x != y && x * y == 0)
                            {
                                continue;
                            }
                            // The float is cast to int before the integer division. Example with a
                            // cell size of 10 and x at 23: offsets -1, 0 and 1 give (int)18/10=1,
                            // 23/10=2 and (int)28/10=2, so a point near a cell edge also reaches
                            // the neighbouring cell.
                            newPos.x = (int)(position.x + clusterSize * 0.5f * x) / clusterSize;
                            newPos.y = (int)(position.z + clusterSize * 0.5f * y) / clusterSize;
                            bool isCenter = (x == 0 && y == 0);
                            if (isCenter)
                            {
                                centerClusterIndex = newPos;
                            }

                            if (currentGroup.TryGetValue(newPos, out Group? group))
                            {
                                if (isCenter)
                                {
                                    existingCenterGroup = group;
                                }

                                // A group with no handlers is not chosen as target; once a target
                                // exists, every later hit is recorded for merging.
                                if (existingTargetGroup == null)
                                {
                                    if (group.BillboardHandlers.Count > 0)
                                    {
                                        existingTargetGroup = group;
                                    }
                                }
                                else
                                {
                                    neighborhoods.Add(newPos);
                                }
                            }
                        }
                    }
                }
                // Falls back to the group on the center cell, which may be empty; if there is
                // still none, the handler starts a new group on its center cell.
                void TryUpdateExistingTargetGroup()
                {
                    if (existingTargetGroup == null)
                    {
                        existingTargetGroup = existingCenterGroup;
                    }
                    if (existingTargetGroup != null)
                    {
                        TryAddGroup();
                    }
                    else
                    {
                        CreateAndAddGroup();
                    }
                }
                void AggregateClusterIndex()
                {
                    existingTargetGroup.AggregatedClusterIndexes.Add(centerClusterIndex);
                }
                void TryAddGroup()
                {
                    existingTargetGroup.BillboardHandlers.Add(billboard); // add to nearest group
                                                                            // merge all neighbourhoods to existing group
                    foreach (Vector2Int neighborhood in neighborhoods)
                    {
                        // Every cell aggregated by a merged group is remapped to the target and
                        // its handlers are moved over, which leaves the merged group empty.
                        Group neighborhoodGroup = currentGroup[neighborhood];
                        if (neighborhoodGroup != existingTargetGroup)
                        {
                            foreach (Vector2Int n in neighborhoodGroup.AggregatedClusterIndexes)
                            {
                                Group otherGroup = currentGroup[n];
                                if (otherGroup != existingTargetGroup)
                                {
                                    foreach (PCUIBillboardHandler handler in otherGroup.BillboardHandlers)
                                    {
                                        existingTargetGroup.BillboardHandlers.Add(handler);
                                    }
                                    otherGroup.BillboardHandlers.Clear();
                                    currentGroup[n] = existingTargetGroup;
                                    existingTargetGroup.AggregatedClusterIndexes.Add(n);
                                }
                            }
                            currentGroup[neighborhood] = existingTargetGroup;
                        }
                    }
                    // The center cell is claimed for the target group when no group holds it
                    // yet, including cell (0,0).
                    if (existingCenterGroup == null)
                    {
                        currentGroup.Add(centerClusterIndex, existingTargetGroup);
                    }
                }
                // The new group starts with this handler only; AggregateClusterIndex then records
                // its center cell.
                void CreateAndAddGroup()
                {
                    existingTargetGroup = new Group() { BillboardHandlers = new HashSet<PCUIBillboardHandler>() { billboard } };
                    currentGroup.Add(centerClusterIndex, existingTargetGroup);
                }

                CreateNeighborhoods();
                TryUpdateExistingTargetGroup();

                // Runs for every handler, so a group's aggregated cells include each member's
                // center cell, and later merges remap all of them.
                AggregateClusterIndex();
            }

            Groups.Add(refGroup, currentGroup);
        }

        private void TryCleanupAllGroupsToRecreate()
        {
            foreach (Dictionary<Vector2Int, Group> groups in Groups.Values)
            {
                TryCleanupGroupToRecreate(groups);
            }
        }

        /// <summary>
        /// After merges, several cells can map to one Group. The first cell met for a Group
        /// computes its center and flags the group, and every later cell holding that Group is
        /// removed, which leaves one cell per Group.
        /// </summary>
        private void TryCleanupGroupToRecreate(Dictionary<Vector2Int, Group> vecToGroup)
        {
            List<Vector2Int> _ClenaupPositionsToRemove = this._ClenaupPositionsToRemove;
            _ClenaupPositionsToRemove.Clear();
            foreach (KeyValuePair<Vector2Int, Group> keyToGroup in vecToGroup)
            {
                Group group = keyToGroup.Value;
                void CalculateCenterPosition()
                {
                    int handlersCount = group.BillboardHandlers.Count;
                    // Example: handlers pivoting at (0,0,0) and (10,0,4) give a center of (5,0,2).
                    if (handlersCount > 0)
                    {
                        group.CenterPosition = Vector3.zero;
                        foreach (PCUIBillboardHandler handler in group.BillboardHandlers)
                        {
                            group.CenterPosition += handler.GetLastPivotPosFromTransform();
                        }
                        group.CenterPosition /= handlersCount;
                    }
                    // Set even for an empty group, so that group's other cells are still removed.
                    group.WasCenterPositionCalculated = true;
                }
                if (group.WasCenterPositionCalculated)
                {
                    _ClenaupPositionsToRemove.Add(keyToGroup.Key);
                }
                else
                {
                    CalculateCenterPosition();
                }
            }
            // Removed after the loop because a Dictionary cannot be changed while it is
            // enumerated.
            foreach (Vector2Int key in _ClenaupPositionsToRemove)
            {
                vecToGroup.Remove(key);
            }

        }

        /// <summary>
        /// Zoomed in with groups applied: handlers are restored and groups dropped. In group view
        /// with no groups, or on a forced refresh, groups are rebuilt and applied. In every other
        /// case the existing groups are kept.
        /// </summary>
        private void TryRefreshGroups()
        {
            if (!ShouldShowInGroups())
            {
                if (IsAnyGroup)
                {
                    CleanupGroups(true);
                    Groups.Clear();
                    ForceRefreshGroups = false;
                }
            }
            else
            {
                if (!IsAnyGroup || ForceRefreshGroups)
                {
                    // Clearing first resets HiddenByGroup on the old members; RefreshGroups skips
                    // hidden handlers, so without this they could never become roots.
                    CleanupGroups(false);
                    RecreateGroups();
                    RefreshGroups();
                    ForceRefreshGroups = false;
                }
            }
        }

        /// <summary>
        /// Runs after TryRefreshGroups, so every handler sees this frame's group flags and
        /// overrides.
        /// </summary>
        private void FixBillboardsVisibilityAfterUpdate()
        {
            foreach (PCUIBillboardHandler billboardHandler in ActiveBillboardHandlers.Values)
            {
                billboardHandler.FixVisibilityAfterUpdate();
            }
        }

        /// <summary>
        /// The first non-null, non-hidden handler of each Group becomes its root. The root moves to
        /// the group center and shows the member count when there are two or more. While the
        /// deposit group view is active, it also forwards hover to the others. Every other member
        /// is hidden by the group.
        /// </summary>
        private void RefreshGroups()
        {
            bool canInteractWithBillboards = CanInteractWithBillboards;
            bool isDepositActive = DepositGroupFilterView.Value.IsActiveView();
            foreach (Dictionary<Vector2Int, Group> groups in Groups.Values)
            {
                foreach (Group group in groups.Values)
                {
                    PCUIBillboardHandler? rootHandler = null;
                    bool toggledFirst = false;
                    int handlersCount = group.BillboardHandlers.Count();
                    // Example: three handlers give the label "3", while a single handler gets no
                    // count.
                    string groupLabel = handlersCount > 1 ? handlersCount.ToString() : "";
                    foreach (PCUIBillboardHandler handler in group.BillboardHandlers)
                    {
                        if (handler == null || handler.HiddenByGroup)
                        {
                            continue;
                        }
                        // Removed before any add, so a refresh never adds a second subscription of
                        // this group's handler.
                        handler.RootBillboard.EventBillboardHoverChanged -= group.OnMainBillboardHoverChanged;
                        if (toggledFirst)
                        {
                            handler.HiddenByGroup = true;
                        }
                        else
                        {
                            rootHandler = handler;
                            handler.PivotPosToOverride = group.CenterPosition;
                            handler.RootBillboard.LabelStringToOverrideByGroup = groupLabel;
                            if (isDepositActive)
                            {
                                handler.RootBillboard.EventBillboardHoverChanged += group.OnMainBillboardHoverChanged;
                            }
                            handler.FixPosAndScaleBeforeUpdate();                            
                        }

                        // Root and hidden members alike are flagged as changed, so all of them
                        // pick up the new overrides.
                        if (handler.RootBillboard.BillboardData != null)
                        {
                            handler.RootBillboard.BillboardData.IsDirty = true;
                        }
                        handler.WasChangesAfterUpdate = true;
                        toggledFirst = true;
                    }
                    //forcing to restart the hover - solving the issue with group and scale
                    if (rootHandler != null & canInteractWithBillboards && rootHandler.RootBillboard.CanInteract() && rootHandler.RootBillboard.IsHovered())
                    {
                        // Firing false and then true also reaches OnMainBillboardHoverChanged when
                        // it is subscribed, so the hidden members are hovered again.
                        rootHandler.RootBillboard.EventBillboardHoverChanged?.Invoke(false);
                        rootHandler.RootBillboard.EventBillboardHoverChanged?.Invoke(true);
                    }
                }
            }
        }

        /// <summary>
        /// Undoes RefreshGroups on every handler of every group: it unhides the handler, clears the
        /// pivot and label overrides and the hover forwarding, and flags the handler as changed.
        /// Groups itself is left as is; TryRefreshGroups clears or rebuilds it.
        /// </summary>
        public void CleanupGroups(bool totaly)
        {
            foreach (KeyValuePair<IGrouping<GroupReference, PCUIBillboardHandler>, Dictionary<Vector2Int, Group>> referenceKeyGroupValue in Groups)
            {
                foreach (KeyValuePair<Vector2Int, Group> vectorKeyBillboardGroup in referenceKeyGroupValue.Value)
                {
                    Group group = vectorKeyBillboardGroup.Value;
                    foreach (PCUIBillboardHandler handler in group.BillboardHandlers)
                    {
                        if (handler == null)
                        {
                            continue;
                        }
                        handler.HiddenByGroup = false;
                        handler.PivotPosToOverride = Vector3.zero;
                        handler.RootBillboard.EventBillboardHoverChanged -= group.OnMainBillboardHoverChanged;
                        handler.RootBillboard.LabelStringToOverrideByGroup = null;
                        if (handler.RootBillboard.BillboardData != null)
                        {
                            handler.RootBillboard.BillboardData.IsDirty = true;
                        }
                        handler.WasChangesAfterUpdate = true;
                    }
                }
            }
        }

        /// <summary>
        /// One cluster of handlers. RefreshGroups subscribes OnMainBillboardHoverChanged to the
        /// root's hover event, and it mirrors that hover onto the members hidden by the group.
        /// </summary>
        public class Group
        {
            public HashSet<PCUIBillboardHandler> BillboardHandlers;
            /// <summary>
            /// Cells this group has absorbed; merges remap every one of them to the surviving
            /// group.
            /// </summary>
            public HashSet<Vector2Int> AggregatedClusterIndexes = new HashSet<Vector2Int>();
            public Vector3 CenterPosition;
            /// <summary>
            /// Set by TryCleanupGroupToRecreate for the first cell seen for this group; later cells
            /// holding the group are removed.
            /// </summary>
            public bool WasCenterPositionCalculated;
            public void OnMainBillboardHoverChanged(bool active)
            {
                foreach (PCUIBillboardHandler handler in BillboardHandlers)
                {
                    if (handler.HiddenByGroup)
                    {
                        handler.RootBillboard.ForceToHover(active);
                    }
                }
            }
        }

        /// <summary>
        /// Pairs a sprite with color/reference groupings; both values are fixed at construction.
        /// </summary>
        public class SpriteGroup
        {
            public Sprite Sprite { get; }
            public IEnumerable<IGrouping<GroupReference, PCUIBillboardHandler>> ReferenceToBillboardGroups { get; }
            public SpriteGroup(Sprite sprite, IEnumerable<IGrouping<GroupReference, PCUIBillboardHandler>> referenceToBillboardGroup)
            {
                this.Sprite = sprite;
                this.ReferenceToBillboardGroups = referenceToBillboardGroup;
            }
        }

        private void RegisterToDragAndDropActivated(PCUIBillboard billboard)
        {
            // Only billboards whose data asks for drag-and-drop visualization are subscribed;
            // unsubscribing first keeps one subscription when the same billboard is refreshed
            // again.
            if (billboard.BillboardData.DragAndDropVisualization)
            {
                billboard.EventDragAndDropActivated -= OnDragAndDropActivated;
                billboard.EventDragAndDropActivated += OnDragAndDropActivated;
            }
        }

        /// <summary>
        /// Called on release and covers both information and feedback billboards; removing a
        /// handler that was never added has no effect on a C# event.
        /// </summary>
        private void UnregisterToDragAndDropActivated(PCUIBillboardHandler billboardHandler)
        {
            void UnregisterListToDragAndDropActivated(List<PCUIBillboard> billboards)
            {
                foreach (PCUIBillboard billboard in billboards)
                {
                    billboard.EventDragAndDropActivated -= OnDragAndDropActivated;
                }
            }
            UnregisterListToDragAndDropActivated(billboardHandler.InformationBillboards);
            UnregisterListToDragAndDropActivated(billboardHandler.FeedbackBillboards);
        }

        /// <summary>
        /// Links DragAndDropVisualization to the billboard that started the drag.
        /// </summary>
        private void OnDragAndDropActivated(PCUIBillboard billboard)
        {
            DragAndDropVisualization.LinkToBillboard(billboard, true);
        }
    }
}
