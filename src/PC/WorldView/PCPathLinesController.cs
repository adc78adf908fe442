/*
 * Draws lines along the logistic paths that touch the selected structures, deposit groups and
 * movable objects, and animates the shared line materials every frame. Selection handlers gather
 * the relevant paths from the resource request path cache, from capsule commands and from moving
 * buildings. For each owner they bind a reference through GetOrCreateRefData, which keeps one
 * PathLineSet per logistic path, taking it from a free pool or creating it. Changes never redraw
 * directly: they set a flag through MarkToRefreshAllPaths, and LateUpdate then re-collects every
 * tracked owner's references and shows or hides each set's lines. NotifyIsSomePathlineToRefresh
 * instead asks LateUpdate to refresh only the lines that report NeedToRefresh.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PC.Buildings;
using PC.Citizens;
using PC.Logistics;
using PC.Positions;
using PC.TerrainGrid;
using Sirenix.OdinInspector;
using Sirenix.Utilities;
using UnityEngine;
using VM;
using Zenject;
using Object = UnityEngine.Object;

namespace PC.WorldView
{
    /// <summary>
    /// Owns every PathLineSet and the maps from owners to their references, and is the single place
    /// where refresh flags are consumed.
    /// </summary>
    public class PCPathLinesController : SerializedMonoBehaviour
    {
        /// <summary>
        /// Reached from PathLineSet.CreatePathLine through PathLinesController to instantiate line
        /// prefabs.
        /// </summary>
        [Inject] private GenericMonoFactory GenericFactory;
        [Inject] private PCLogisticManager LogisticManager;
        [Inject] private PCBuildingManager BuildingManager;
        [Inject] private IGameManager GameManager;
        [Inject] private PCDefaults Defaults;
        /// <summary>
        /// Cast to PCResourceRequestManager in RefreshPathsForStructure to read its path cache and
        /// provider list.
        /// </summary>
        [Inject] private IResourceRequestManager ResourceRequestManager;
        /// <summary>
        /// Filters deposit-building providers by whether any deposit group meets the receiver's
        /// requirements.
        /// </summary>
        [Inject] private PCDepositGroupManager DepositGroupManager;

        /// <summary>
        /// Selects which prefab from PathLinePrefabs a line is created from, so a set can hold one
        /// line per value.
        /// </summary>
        public enum EPathLineType
        {
            Default,
            HeapRemoving,
            Supplying,
            CitizenNeed,
            /// <summary>
            /// Bound in addition to Default while a command is running, so one path can carry two
            /// lines at once; RefreshPathLineSet also switches the shown state to Traveled for it.
            /// </summary>
            Traveled
        }

        [Serializable]
        public class PathLineReferenceData
        {
            /// <summary>
            /// Null after Unbind; ClearAndRefresh and Unbind use it to reach the controller.
            /// </summary>
            public PathLineSet ParentPathLineSet;
            public object RefObject;
            /// <summary>
            /// Holds the path passed to Set. This can differ from the set's own path when
            /// GetOrCreateRefData fell back to the command's LastValuableLogisticPath, and
            /// UpdatePathLine matches references by this value.
            /// </summary>
            public PCLogisticPath LogisticPath { get; private set; }
            public PCLogisticRequest LogisticRequest { get; private set; }

            public EPathLineType PathLineType { get; private set; }

            public PCAbstractPositionChangeCommand Command;

            public void Initialize(PathLineSet parentPathLineSet)
            {
                ParentPathLineSet = parentPathLineSet;
            }

            /// <summary>
            /// Clear runs first, so handlers attached to the previous command are removed before
            /// new ones are added, even when the same command is set again.
            /// </summary>
            public void Set(object refObject, PCAbstractPositionChangeCommand command, PCLogisticPath path,
                PCLogisticRequest request, EPathLineType type)
            {
                Clear();
                RefObject = refObject;
                Command = command;
                LogisticPath = path;
                LogisticRequest = request;
                PathLineType = type;

                // The request handler is removed before it is added, so repeated Set calls leave
                // only one subscription.
                if (!LogisticRequest.SafeIsUnityNull())
                {
                    LogisticRequest.EventRequestDisposed -= OnRequestDisposed;
                    LogisticRequest.EventRequestDisposed += OnRequestDisposed;
                }

                // Completion, cancellation or disposal of the command each clear this reference
                // and schedule a full rebuild.
                if (!Command.SafeIsUnityNull())
                {
                    Command.EventCompleted += ClearAndRefresh;
                    Command.EventCanceled += ClearAndRefresh;
                    Command.EventDisposed += ClearAndRefresh;
                }
            }

            /// <summary>
            /// Unsubscribes itself from the disposed request. It clears the reference only when no
            /// command is set; while a command exists, the command's own events decide when the
            /// reference is cleared.
            /// </summary>
            void OnRequestDisposed(PCLogisticRequest request)
            {
                request.EventRequestDisposed -= OnRequestDisposed;
                if (Command.SafeIsUnityNull())
                {
                    ClearAndRefresh();
                }
            }

            /// <summary>
            /// Does not remove itself from the parent's lists. The next RefreshPathLineSet prunes
            /// it, because Exist() returns false once command and request are null.
            /// </summary>
            void ClearAndRefresh()
            {
                Clear();
                if (ParentPathLineSet != null)
                {
                    ParentPathLineSet.PathLinesController.MarkToRefreshAllPaths();
                }
            }

            /// <summary>
            /// RefObject and PathLineType stay set, so lookups by RefObject still find a cleared
            /// entry until RefreshPathLineSet removes it.
            /// </summary>
            public void Clear()
            {
                LogisticPath = null;
                LogisticRequest = null;
                ClearCommand();
            }

            /// <summary>
            /// Detaches the three handlers that Set attached and drops the command; it does nothing
            /// when no command is held.
            /// </summary>
            public void ClearCommand()
            {
                if (!Command.SafeIsUnityNull())
                {
                    Command.EventCompleted -= ClearAndRefresh;
                    Command.EventCanceled -= ClearAndRefresh;
                    Command.EventDisposed -= ClearAndRefresh;
                    Command = null;
                }
            }

            /// <summary>
            /// True while the owner is set and either a command or a request is still alive;
            /// RefreshPathLineSet removes the references for which this is false.
            /// </summary>
            public bool Exist()
            {
                return RefObject != null && (!Command.SafeIsUnityNull() || !LogisticRequest.SafeIsUnityNull());
            }

            /// <summary>
            /// Stricter than Exist: a command counts only while IsRunning, but any live request
            /// still counts. RefreshPathLineSet uses it to choose the Active state.
            /// </summary>
            public bool IsActive()
            {
                return RefObject != null && ((!Command.SafeIsUnityNull() && Command.IsRunning) || !LogisticRequest.SafeIsUnityNull());
            }

            /// <summary>
            /// Removes this reference from every type list of its set and requests a rebuild for
            /// each removal, then clears it and detaches it from the set. Called when the owning
            /// structure or capsule is deselected.
            /// </summary>
            public void Unbind()
            {
                if (ParentPathLineSet != null)
                {
                    foreach (var pair in ParentPathLineSet.TypeToReferences)
                    {
                        if (pair.Value.Remove(this))
                        {
                            ParentPathLineSet.PathLinesController.MarkToRefreshAllPaths();
                        }
                    }
                }

                Clear();
                ParentPathLineSet = null;
            }
        }

        /// <summary>
        /// Groups everything drawn for one logistic path: the references per line type and the
        /// PCPathLine per type. Sets are keyed by path in LogisticPathToPathlineSet, moved to
        /// FreePathlineSets when their path is destroyed, and reused from there by
        /// GetOrCreateRefData.
        /// </summary>
        [Serializable]
        public class PathLineSet
        {
            public PCPathLinesController PathLinesController;
            public PCLogisticPath LogisticPath;

            /// <summary>
            /// A type key is added on the first BindReference for that type; a key whose list has
            /// become empty counts as unwanted in RefreshPathLineSet.
            /// </summary>
            [SerializeField]
            public Dictionary<EPathLineType, List<PathLineReferenceData>> TypeToReferences =
                new Dictionary<EPathLineType, List<PathLineReferenceData>>();

            /// <summary>
            /// Values can be null, because GetOrAddPathLine adds the key before it tries to create
            /// the line and creation may fail.
            /// </summary>
            [SerializeField]
            public Dictionary<EPathLineType, PCPathLine> TypeToPathLineInstance =
                new Dictionary<EPathLineType, PCPathLine>();

            /// <summary>
            /// The controller is stored first because later calls on this set reach it to request
            /// refreshes and create lines.
            /// </summary>
            public void Initialize(PCPathLinesController pathLinesController, PCLogisticPath logisticPath)
            {
                PathLinesController = pathLinesController;
                ReinitializePathLineSet(logisticPath);
            }

            /// <summary>
            /// Moves the event subscriptions from the old path to the new one, clears and drops all
            /// references, then re-lays out existing line objects on the new path. Runs both when a
            /// pooled set is reused for another path and when the same path recalculates.
            /// </summary>
            public void ReinitializePathLineSet(PCLogisticPath logisticPath)
            {
                UnregisterLogisticPath();
                LogisticPath = logisticPath;
                RegisterLogisticPath();
                // Recorded before the references are cleared: a rebuild is requested only if there
                // were references, since the rebuild rebinds the owners.
                bool wasContent = TypeToReferences.Count > 0;

                foreach (var pair in TypeToReferences.Values)
                {
                    foreach (var reference in pair)
                    {
                        reference.Clear();
                    }
                }

                TypeToReferences.Clear();

                if (LogisticPath == null)
                {
                    Debug.LogError("[Visual] ReinitializePathLineSet. LogisticPath == null!");
                }
                else
                {
                    // Line objects are kept and not recreated; with the references cleared, each
                    // gets null reference data until owners bind again.
                    foreach (var pair in TypeToPathLineInstance)
                    {
                        UpdatePathLine(pair.Value, LogisticPath, pair.Key);
                    }
                }

                if (wasContent)
                {
                    PathLinesController.MarkToRefreshAllPaths();
                }
            }

            void OnStructureDisposed(PCWorldObject worldObject)
            {
                CheckMustToRefresh();
            }

            /// <summary>
            /// Requests a full rebuild when the set has no path, or when either endpoint structure
            /// is missing or disposed.
            /// </summary>
            void CheckMustToRefresh()
            {
                if (LogisticPath == null)
                {
                    PathLinesController.MarkToRefreshAllPaths();
                    return;
                }

                PCStructureInstance sourceInstance = LogisticPath.GetSourceStructureInstance();
                PCStructureInstance destinationInstance = LogisticPath.GetDestinationStructureInstance();

                if (!sourceInstance || sourceInstance.WasDisposed() ||
                    !destinationInstance || destinationInstance.WasDisposed())
                {
                    PathLinesController.MarkToRefreshAllPaths();
                }
            }

            /// <summary>
            /// Subscribes to endpoint disposal, to the start of a recalculation and to path
            /// destruction. UnregisterLogisticPath mirrors this and also removes the Calculated
            /// handler added during a recalculation.
            /// </summary>
            void RegisterLogisticPath()
            {
                if (LogisticPath)
                {
                    PCStructureInstance sourceInstance = LogisticPath.GetSourceStructureInstance();
                    PCStructureInstance destinationInstance = LogisticPath.GetDestinationStructureInstance();

                    if (sourceInstance)
                    {
                        sourceInstance.WorldObjectDisposedListeners += OnStructureDisposed;
                    }

                    if (destinationInstance)
                    {
                        destinationInstance.WorldObjectDisposedListeners += OnStructureDisposed;
                    }

                    // The Calculated handler is attached only once a recalculation starts; see
                    // OnLogisticPathRecalculatedEvent.
                    LogisticPath.NotifyOnRecalculating(OnLogisticPathRecalculatedEvent);

                    LogisticPath.EventPathDestroyed += OnLogisticPathDestroyed;
                }
            }

            void UnregisterLogisticPath()
            {
                if (LogisticPath)
                {
                    PCStructureInstance sourceInstance = LogisticPath.GetSourceStructureInstance();
                    PCStructureInstance destinationInstance = LogisticPath.GetDestinationStructureInstance();

                    if (sourceInstance)
                    {
                        sourceInstance.WorldObjectDisposedListeners -= OnStructureDisposed;
                    }

                    if (destinationInstance)
                    {
                        destinationInstance.WorldObjectDisposedListeners -= OnStructureDisposed;
                    }

                    LogisticPath.UnnotifyOnRecalculating(OnLogisticPathRecalculatedEvent);

                    LogisticPath.EventPathDestroyed -= OnLogisticPathDestroyed;

                    LogisticPath.Calculated -= OnRecalculated;
                }
            }

            /// <summary>
            /// Removing before adding keeps at most one Calculated subscription, however many
            /// recalculations start before one finishes.
            /// </summary>
            void OnLogisticPathRecalculatedEvent(PCLogisticPath logisticPath)
            {
                LogisticPath.Calculated -= OnRecalculated;
                LogisticPath.Calculated += OnRecalculated;
            }

            /// <summary>
            /// Reinitializes on the same path, so geometry is rebuilt from the new tiles. The
            /// Unregister step inside removes this Calculated handler, so it runs once per
            /// recalculation.
            /// </summary>
            void OnRecalculated(PCLogisticPath logisticPath)
            {
                ReinitializePathLineSet(LogisticPath);
            }

            /// <summary>
            /// Ignores events for any other path. Hides the lines, returns the set to the free pool
            /// and drops its map entry. References and line instances stay in the set until
            /// ReinitializePathLineSet reuses it.
            /// </summary>
            void OnLogisticPathDestroyed(PCLogisticPath logisticPath)
            {
                if (logisticPath && logisticPath == LogisticPath)
                {
                    LogisticPath.EventPathDestroyed -= OnLogisticPathDestroyed;

                    foreach (var pair in TypeToPathLineInstance)
                    {
                        pair.Value?.Hide();
                    }

                    PathLinesController.FreePathlineSets.Add(this);
                    PathLinesController.LogisticPathToPathlineSet.Remove(logisticPath);
                    UnregisterLogisticPath();
                }
            }

            /// <summary>
            /// Returns null when a reference for refObj already exists under this type, including a
            /// cleared one not yet pruned; callers skip a null result. Creating the type list and
            /// creating a reference each request a full rebuild.
            /// </summary>
            public PathLineReferenceData BindReference(EPathLineType type, object refObj,
                PCAbstractPositionChangeCommand command, PCLogisticPath path, PCLogisticRequest request)
            {
                PathLineReferenceData refData = null;

                List<PathLineReferenceData> refDataList = null;
                if (!TypeToReferences.TryGetValue(type, out refDataList))
                {
                    refDataList = new List<PathLineReferenceData>();
                    TypeToReferences.Add(type, refDataList);
                    PathLinesController.MarkToRefreshAllPaths();
                }

                var exist = refDataList.Exists(r => r.RefObject == refObj);
                {
                    if (!exist)
                    {
                        refData = new PathLineReferenceData();
                        refData.Initialize(this);
                        refData.Set(refObj, command, path, request, type);
                        refDataList.Add(refData);
                        PathLinesController.MarkToRefreshAllPaths();
                    }
                }
                return refData;
            }

            /// <summary>
            /// Removes refObj's reference from every type list of this set.
            /// </summary>
            public void UnbindReference(object refObj)
            {
                foreach (var pair in TypeToReferences)
                {
                    UnbindReference(pair.Key, refObj);
                }
            }

            public void UnbindReference(EPathLineType type, object refObj)
            {
                List<PathLineReferenceData> refDataList = null;

                if (TypeToReferences.TryGetValue(type, out refDataList))
                {
                    var data = refDataList.Find(r => r.RefObject == refObj);
                    if (data != null)
                    {
                        // Cleared before removal so its command and request handlers are detached.
                        data.Clear();

                        if (refDataList.Remove(data))
                        {
                            PathLinesController.MarkToRefreshAllPaths();
                        }
                    }
                }
            }

            public bool IsBindedReference(object refObj)
            {
                foreach (var pair in TypeToReferences)
                {
                    if (GetBindedReference(pair.Key, refObj) != null)
                    {
                        return true;
                    }
                }
                return false;
            }

            /// <summary>
            /// Returns the first reference of that type whose RefObject is the very same object, or
            /// null. Both operands are typed object, so == compares references.
            /// </summary>
            public PathLineReferenceData GetBindedReference(EPathLineType type, object refObj)
            {
                List<PathLineReferenceData> refDataList = null;

                if (TypeToReferences.TryGetValue(type, out refDataList))
                {
                    var data = refDataList.Find(r => r.RefObject == refObj);
                    if (data != null)
                    {
                        return data;
                    }
                }

                return null;
            }

            /// <summary>
            /// Picks, among the structure's occupied tiles, the one closest to toTile in grid index
            /// space, so the line joins the building's edge. Returns CenterTile when OccupiedTiles
            /// is empty and toTile when there is no structure. Example: occupied (2,2) and (3,2)
            /// with toTile (5,2) give distances 3 and 2, so (3,2) wins; a strict &lt; keeps the
            /// earlier tile on ties.
            /// </summary>
            PCTerrainGridTile GetClosestTile(PCStructureInstance fromStructure, PCTerrainGridTile toTile)
            {
                if (fromStructure != null)
                {
                    PCTerrainGridTile foundTile = fromStructure.CenterTile;
                    float closestDistance = float.MaxValue;

                    foreach (var tile in fromStructure.OccupiedTiles)
                    {
                        float distance = Vector2Int.Distance(
                            new Vector2Int(tile.GlobalIndex_X, tile.GlobalIndex_Y),
                            new Vector2Int(toTile.GlobalIndex_X, toTile.GlobalIndex_Y));

                        if (distance < closestDistance)
                        {
                            closestDistance = distance;
                            foundTile = tile;
                        }
                    }

                    return foundTile;
                }

                return toTile;
            }

            /// <summary>
            /// Builds the tile list for one line from the path's grid tiles, adding the closest
            /// source tile at the front and the closest destination tile at the end when they
            /// differ from the path ends. The line keeps its current State. Its reference data is
            /// the first reference of that type whose LogisticPath equals this path, or null.
            /// </summary>
            void UpdatePathLine(PCPathLine pathLine, PCLogisticPath logisticPath, EPathLineType type)
            {
                if (pathLine == null)
                {
                    Debug.LogWarning("[Visual] UpdatePathLine. pathLine == null!");
                    return;
                }

                if (logisticPath == null)
                {
                    Debug.LogWarning("[Visual] UpdatePathLine. logisticPath == null!");
                    return;
                }

                if (!logisticPath.ExistPathFindingData)
                {
                    Debug.LogWarning("[Visual] UpdatePathLine. !logisticPath.ExistPathFindingData!");
                    return;
                }

                // Without usable tiles, the line is still initialized, with an empty list and a
                // logistic value of 0.
                List<PCTerrainGridTile> gridTiles = new List<PCTerrainGridTile>();
                int logisticValue = 0;

                if (pathLine != null && logisticPath != null && logisticPath.ExistPathFindingData)
                {
                    var path = logisticPath.GetPathGridTiles();

                    // A non-positive PathValue is treated as no path at all.
                    if (logisticPath.GetPathFindingData.PathValue <= 0f)
                    {
                        path = null;
                    }

                    if (path != null && path.Count > 0)
                    {
                        // Copied into a new list so the insert and add below do not change the
                        // list returned by GetPathGridTiles.
                        foreach (var tile in path)
                        {
                            gridTiles.Add(tile);
                        }

                        PCStructureInstance sourceInstance = logisticPath.GetSourceStructureInstance();
                        if (sourceInstance)
                        {
                            PCTerrainGridTile firstTile = path[0];
                            PCTerrainGridTile structureFirstTile = GetClosestTile(sourceInstance, firstTile);

                            if (firstTile != structureFirstTile)
                            {
                                gridTiles.Insert(0, structureFirstTile);
                            }
                        }

                        PCStructureInstance destinationInstance = logisticPath.GetDestinationStructureInstance();
                        if (destinationInstance)
                        {
                            PCTerrainGridTile lastTile = path[path.Count - 1];
                            PCTerrainGridTile structureLastTile = GetClosestTile(destinationInstance, lastTile);

                            if (lastTile != structureLastTile)
                            {
                                gridTiles.Add(structureLastTile);
                            }
                        }

                        logisticValue = logisticPath.GetLogisticValue();
                    }
                }

                PathLineReferenceData pathLineReferenceData = null;

                if (TypeToReferences.TryGetValue(type, out var references))
                {
                    pathLineReferenceData = references.FirstOrDefault(d => d.LogisticPath == logisticPath);
                }

                pathLine.Initialize(gridTiles, this, pathLine.State, pathLineReferenceData, logisticValue);
            }

            /// <summary>
            /// Instantiates the prefab for the type under the controller's transform and lays it
            /// out via UpdatePathLine. Returns null when the prefab or path is missing, when there
            /// is no path-finding data, or when PathValue is not positive.
            /// </summary>
            PCPathLine CreatePathLine(PCLogisticPath logisticPath, EPathLineType type)
            {
                // Read with the indexer, so every type that gets bound needs an entry in
                // PathLinePrefabs or this throws.
                var prefab = PathLinesController.PathLinePrefabs[type];
                if (prefab == null)
                {
                    Debug.LogWarning("[Visual] CreatePathLine. prefab == null!");
                    return null;
                }

                if (logisticPath == null)
                {
                    Debug.LogWarning("[Visual] CreatePathLine. logisticPath == null!");
                    return null;
                }

                if (!logisticPath.ExistPathFindingData)
                {
                    return null;
                }

                if (prefab != null && logisticPath != null && logisticPath.ExistPathFindingData &&
                    logisticPath.GetPathFindingData.PathValue > 0f)
                {
                    PCPathLine resultPathLine =
                        PathLinesController.GenericFactory.Create<PCPathLine>(
                            prefab,
                            Vector3.zero,
                            Quaternion.identity,
                            PathLinesController.transform
                        );

                    resultPathLine.transform.SetParent(PathLinesController.transform, true);

                    // The instance takes the prefab's local rotation, now relative to the
                    // controller.
                    resultPathLine.transform.localRotation = prefab.transform.localRotation;
                    UpdatePathLine(resultPathLine, logisticPath, type);

                    // Lets the controller remove the line from PathLines when the line reports its
                    // removal.
                    resultPathLine.EventPathLineRemoved += PathLinesController.OnLineRemoved;
                    return resultPathLine;
                }

                return null;
            }

            /// <summary>
            /// Returns the existing line for the type or tries to create one. The key is added with
            /// a null value first, so creation is retried on each call while the value stays null.
            /// </summary>
            public PCPathLine GetOrAddPathLine(EPathLineType type)
            {
                if (LogisticPath == null)
                {
                    Debug.LogError("[Visual] No parentPathLineSet.LogisticPath!");
                    return null;
                }

                PCPathLine line = null;

                if (TypeToPathLineInstance.TryGetValue(type, out line))
                {
                    if (line != null)
                    {
                        return line;
                    }
                }
                else
                {
                    TypeToPathLineInstance.Add(type, null);
                }

                line = CreatePathLine(LogisticPath, type);

                if (line)
                {
                    TypeToPathLineInstance[type] = line;
                }

                return line;
            }
        }

        /// <summary>
        /// The distinct material data gathered from all prefabs once the game is ready; LateUpdate
        /// advances each one with the shared AnimTime.
        /// </summary>
        private List<PCPathLineMaterialData> PathLineMaterials = new List<PCPathLineMaterialData>();

        public float PathsAnimationSpeed = 1f;

        /// <summary>
        /// Grows by PathsAnimationSpeed per real second on unscaled time, so it keeps moving
        /// whatever the time scale; at speed 1.5, two seconds add 3.
        /// </summary>
        private float AnimTime = 0f;

        [SerializeField]
        private Dictionary<EPathLineType, PCPathLine> PathLinePrefabs = new Dictionary<EPathLineType, PCPathLine>();

        List<PCPathLine> PathLines = new List<PCPathLine>();

        [SerializeField]
        private PCWorldViewController WorldViewController;

        [SerializeField]
        public PCTerrainGridController TerrainGridController;

        [SerializeField]
        private PCTerrainGridSelectionController TerrainGridSelectionController;

        /// <summary>
        /// The references bound for each shown structure. The keys also decide which structures
        /// RefreshPathsForAllStructures rebuilds, and a list may be empty when only the selection
        /// was registered.
        /// </summary>
        [SerializeField]
        Dictionary<PCStructureInstance, List<PathLineReferenceData>> StructuresToPathlineSets =
            new Dictionary<PCStructureInstance, List<PathLineReferenceData>>();

        /// <summary>
        /// References bound for each selected capsule; these are rebound but not cleared during a
        /// full rebuild.
        /// </summary>
        [SerializeField]
        Dictionary<AStarCapsule, List<PathLineReferenceData>> MoveableObjectToPathlines =
            new Dictionary<AStarCapsule, List<PathLineReferenceData>>();

        /// <summary>
        /// At most one set per logistic path; an entry is removed when its path is destroyed.
        /// </summary>
        [SerializeField]
        Dictionary<PCLogisticPath, PathLineSet> LogisticPathToPathlineSet =
            new Dictionary<PCLogisticPath, PathLineSet>();

        /// <summary>
        /// Sets whose paths were destroyed, waiting to be reused; GetOrCreateRefData takes from the
        /// front.
        /// </summary>
        [SerializeField]
        List<PathLineSet> FreePathlineSets = new List<PathLineSet>();

        [SerializeField]
        PCDepositGroupSelectionController DepositGroupSelectionController;

        /// <summary>
        /// Returns the live list, so callers see later removals.
        /// </summary>
        public List<PCPathLine> GetAllPathLines => PathLines;

        /// <summary>
        /// Both flags are read and reset in LateUpdate, so any number of requests in one frame cost
        /// one pass.
        /// </summary>
        bool DoRefreshAllPaths = false;
        bool IsSomePathlineToRefresh = false;

        void RefreshAllPathLineSets()
        {
            foreach (var pair in LogisticPathToPathlineSet)
            {
                RefreshPathLineSet(pair.Value);
            }
        }

        /// <summary>
        /// Finds the set for the path to draw, then binds or re-points refObj's reference of the
        /// given type. When path has no positive logistic value, the command's
        /// LastValuableLogisticPath is drawn instead, while the reference still stores the original
        /// path. Returns null when no drawable path remains or it has no path-finding data.
        /// </summary>
        PathLineReferenceData GetOrCreateRefData(object refObj,
            PCAbstractPositionChangeCommand command, PCLogisticPath path,
            PCLogisticRequest request,
            EPathLineType type = EPathLineType.Default)
        {
            if (!path)
            {
                Debug.LogError("[Visual] GetPathLineSet. We shouldn't be here! no path");
                return null;
            }

            PCLogisticPath actualPath = path;

            if (!actualPath || actualPath.GetLogisticValue() <= 0)
            {
                if (command)
                {
                    actualPath = command.LastValuableLogisticPath;
                }
            }

            if (!actualPath)
            {
                return null;
            }

            if (actualPath.GetPathFindingData == null)
            {
                Debug.LogError("[Visual] GetPathLineSet.GetPathFindingData is NULL");
                return null;
            }

            PathLineReferenceData refData = null;
            PathLineSet pathLineSet = null;

            if (LogisticPathToPathlineSet.TryGetValue(actualPath, out pathLineSet))
            {
                refData = pathLineSet.GetBindedReference(type, refObj);
            }
            else
            {
                // No set exists for this path: reuse a pooled set, or create one when the pool is
                // empty, and register it under the path.
                if (FreePathlineSets.Count > 0)
                {
                    pathLineSet = FreePathlineSets[0];
                    FreePathlineSets.RemoveAt(0);
                    pathLineSet.ReinitializePathLineSet(actualPath);
                }
                else
                {
                    pathLineSet = new PathLineSet();
                    pathLineSet.Initialize(this, actualPath);
                }

                LogisticPathToPathlineSet.Add(actualPath, pathLineSet);
            }

            // A reference found on an existing set is re-pointed with Set, which drops its old
            // subscriptions first; otherwise BindReference creates one.
            if (refData == null)
            {
                refData = pathLineSet.BindReference(type, refObj, command, path, request);
            }
            else
            {
                refData.Set(refObj, command, path, request, type);
            }

            return refData;
        }

        /// <summary>
        /// Prunes references that no longer Exist, then shows the line for each remaining
        /// reference's type. When no type has any reference left, it hides every line and drops the
        /// null line entries.
        /// </summary>
        void RefreshPathLineSet(PathLineSet pathLineSet)
        {
            // Shared by all references and types in this call and never reset to Idle. Once a
            // reference sets Traveled or Active, later references keep that state unless one sets
            // it again.
            PCPathLine.EPathLineState state = PCPathLine.EPathLineState.Idle;

            HashSet<EPathLineType> addedTypes = new HashSet<EPathLineType>();


            if (pathLineSet.LogisticPath != null)
            {
                foreach (var pair in pathLineSet.TypeToReferences)
                {
                    pair.Value.RemoveAll(data => !data.Exist());

                    if (pair.Value.Count > 0)
                    {
                        foreach (var refData in pair.Value)
                        {
                            if (refData.PathLineType == EPathLineType.Traveled)
                            {
                                state = PCPathLine.EPathLineState.Traveled;
                            }
                            else
                            {
                                if (refData.IsActive())
                                {
                                    state = PCPathLine.EPathLineState.Active;
                                }
                            }

                            var pathLine = pathLineSet.GetOrAddPathLine(refData.PathLineType);
                            if (pathLine)
                            {
                                pathLine.Show(state, refData);
                            }
                        }

                        addedTypes.Add(pair.Key);
                    }
                }
            }

            List<EPathLineType> toRemove = null;
            foreach (var pair in pathLineSet.TypeToPathLineInstance)
            {
                // Lines are hidden only when no type has references at all; a type whose
                // references are gone keeps its line visible while another type still has some.
                if (addedTypes.Count == 0)
                {
                    if (pair.Value == null)
                    {
                        if (toRemove == null)
                        {
                            toRemove = new List<EPathLineType>();
                        }

                        toRemove.Add(pair.Key);
                    }
                    else
                    {
                        pair.Value.Hide();
                    }
                }
            }

            // Removed after the loop because the dictionary cannot change while it is being
            // enumerated.
            if (toRemove != null)
            {
                foreach (var obj in toRemove)
                {
                    pathLineSet.TypeToPathLineInstance.Remove(obj);
                }
            }
        }

        /// <summary>
        /// Subscribes to selection and logistic request events; material collection waits until the
        /// game is ready, either now or on the ready event.
        /// </summary>
        void Start()
        {
            TerrainGridSelectionController.StructureSelectedEvent += OnStructureSelected;
            TerrainGridSelectionController.StructureDeselectedEvent += OnStructureDeselected;

            DepositGroupSelectionController.DepositGroupSelectedEvent += OnDepositGroupSelected;
            DepositGroupSelectionController.DepositGroupDeselectedEvent += OnDepositGroupDeselected;

            LogisticManager.GetState().EventNonSerializedLogisticRequestProviderAdded +=
                OnLogisticRequestProviderAdded;
            LogisticManager.GetState().EventNonSerializedLogisticRequestProviderRemoved +=
                OnLogisticRequestProviderRemoved;

            LogisticManager.GetState().EventNonSerializedLogisticRequestReceiverAdded +=
                OnLogisticRequestReceiverAdded;
            LogisticManager.GetState().EventNonSerializedLogisticRequestReceiverRemoved +=
                OnLogisticRequestReceiverRemoved;

            if (!GameManager.IsGameReadyToPlay())
            {
                GameManager.EventGameReadyToPlay += OnGameReadyToPlay;
            }
            else
            {
                OnGameReadyToPlay();
            }
        }

        /// <summary>
        /// Collects the materials once the game can be played; LateUpdate does no work before then.
        /// </summary>
        void OnGameReadyToPlay()
        {
            GameManager.RemoveOnGameReadyToPlayListenerIfWasInvoked(OnGameReadyToPlay);
            CollectPathLineMaterials();
        }

        void OnDestroy()
        {
            if (GameManager != null)
            {
                GameManager.EventGameReadyToPlay -= OnGameReadyToPlay;
            }
        }

        /// <summary>
        /// Gathers each prefab's material data into one list, skipping null prefabs and data
        /// already added. Example: two prefabs sharing one material data add it once.
        /// </summary>
        void CollectPathLineMaterials()
        {
            foreach (var pair in PathLinePrefabs)
            {
                if (!pair.Value)
                {
                    Debug.LogError("[Visual] PathLinePrefabs has nulls!");
                    continue;
                }

                foreach (var materialPair in pair.Value.PathLineMaterials)
                {
                    if (!PathLineMaterials.Contains(materialPair.Value))
                    {
                        PathLineMaterials.Add(materialPair.Value);
                    }
                }
            }
        }

        /// <summary>
        /// Advances the material animation, then either runs the full rebuild, if one was
        /// requested, or refreshes only the lines that ask for it.
        /// </summary>
        void LateUpdate()
        {
            if (!GameManager.IsGameReadyToPlay() || GameManager.IsGameDisposing())
            {
                return;
            }

            AnimTime += PathsAnimationSpeed * Time.unscaledDeltaTime;

            foreach (var pathLineData in PathLineMaterials)
            {
                if (pathLineData != null)
                {
                    pathLineData.OnUpdate(AnimTime);
                }
            }

            if (DoRefreshAllPaths)
            {
                // Structures are deselected and reselected and capsules rebound before
                // RefreshAllPathLineSets, so the show and hide pass sees the fresh references.
                RefreshPathsForAllStructures();
                RefreshPathsForAllMovableObjects();

                RefreshAllPathLineSets();

                // Both flags are reset after the rebuild, so refresh requests raised by the
                // rebinding itself do not cause another rebuild next frame.
                DoRefreshAllPaths = false;
                IsSomePathlineToRefresh = false;
            }
            else
            {
                if (IsSomePathlineToRefresh)
                {
                    foreach (var pair in LogisticPathToPathlineSet)
                    {
                        if (pair.Value != null)
                        {
                            foreach (var lineSetPair in pair.Value.TypeToPathLineInstance)
                            {
                                if (lineSetPair.Value == null)
                                {
                                    continue;
                                }

                                // Only visible lines that report NeedToRefresh are refreshed;
                                // lines in hidden sets are left alone.
                                if (lineSetPair.Value.NeedToRefresh() &&
                                    lineSetPair.Value.isActiveAndEnabled)
                                {
                                    lineSetPair.Value.Refresh();
                                }
                            }
                        }
                    }

                    IsSomePathlineToRefresh = false;
                }
            }
        }

        /// <summary>
        /// Only structures with content are tracked. The structure is registered with an empty list
        /// before its current paths are bound.
        /// </summary>
        void OnStructureSelected(PCStructureInstance structureInstance)
        {
            if (structureInstance != null)
            {
                if (structureInstance.HaveContent())
                {
                    AddStructurePathLineSet(structureInstance, null);

                    RefreshPathsForStructure(structureInstance);
                }
            }
        }

        /// <summary>
        /// The removal handler is removed then added so reselecting a group does not subscribe
        /// twice. Each covered building's structure is selected as if it had been picked alone.
        /// </summary>
        void OnDepositGroupSelected(IDepositGroup depositGroup)
        {
            depositGroup.EventBuildingRemoved -= OnBuildingDeselected;
            depositGroup.EventBuildingRemoved += OnBuildingDeselected;
            foreach (var containedBuilding in depositGroup.CoveredBuildings)
            {
                if (containedBuilding)
                {
                    var structureInstance = containedBuilding.GetStructureInstance();
                    if (structureInstance)
                    {
                        OnStructureSelected(structureInstance);
                    }
                }
            }
        }

        /// <summary>
        /// Disposal of a tracked structure is handled as a deselection.
        /// </summary>
        private void OnWorldObjectDisposed(PCWorldObject worldObject)
        {
            if (worldObject is PCStructureInstance si)
            {
                OnStructureDeselected(si);
            }
        }

        /// <summary>
        /// Unbinds every reference bound for the structure, which removes them from their sets and
        /// requests a rebuild. It then forgets the structure and stops watching its disposal.
        /// </summary>
        void OnStructureDeselected(PCStructureInstance structureInstance)
        {
            if (structureInstance)
            {
                structureInstance.WorldObjectDisposedListeners -= OnWorldObjectDisposed;

                List<PathLineReferenceData> refs = null;

                if (StructuresToPathlineSets.TryGetValue(structureInstance, out refs))
                {
                    if (refs != null)
                    {
                        for (int i = refs.Count - 1; i >= 0; --i)
                        {
                            var lineRef = refs[i];

                            if (lineRef != null)
                            {
                                lineRef.Unbind();
                            }
                        }
                    }

                    StructuresToPathlineSets.Remove(structureInstance);
                }
            }
        }

        void OnRequestDisposed()
        {
        }

        void OnBuildingDeselected(IDepositGroup depositGroup, PCBuildingInstance buildingInstance)
        {
            var structureInstance = buildingInstance.GetStructureInstance();
            if (structureInstance)
            {
                OnStructureDeselected(structureInstance);
            }
        }

        /// <summary>
        /// Stops tracking buildings leaving the group, then deselects each covered building's
        /// structure.
        /// </summary>
        void OnDepositGroupDeselected(IDepositGroup depositGroup)
        {
            depositGroup.EventBuildingRemoved -= OnBuildingDeselected;
            foreach (var containedBuilding in depositGroup.CoveredBuildings)
            {
                if (containedBuilding)
                {
                    OnBuildingDeselected(depositGroup, containedBuilding);
                }
            }
        }

        /// <summary>
        /// Registers the capsule, then binds lines for its current command.
        /// </summary>
        public void OnMoveableObjectSelected(AStarCapsule moveableObject)
        {
            if (moveableObject != null)
            {
                AddMovableObjectPathLineSet(moveableObject, null);
            }

            RefreshPathsForMovableObject(moveableObject);
        }

        /// <summary>
        /// Unbinds every reference bound for the capsule and forgets it; capsules get no disposal
        /// listener.
        /// </summary>
        public void OnMoveableObjectDeselected(AStarCapsule moveableObject)
        {
            if (moveableObject)
            {
                List<PathLineReferenceData> refs = null;

                if (MoveableObjectToPathlines.TryGetValue(moveableObject, out refs))
                {
                    if (refs != null)
                    {
                        for (int i = refs.Count - 1; i >= 0; --i)
                        {
                            var lineRef = refs[i];

                            if (lineRef != null)
                            {
                                lineRef.Unbind();
                            }
                        }
                    }

                    MoveableObjectToPathlines.Remove(moveableObject);
                }
            }
        }

        /// <summary>
        /// Keys are copied because deselection removes and selection re-adds entries during the
        /// loop. Deselecting first drops stale references, so selection binds only current paths; a
        /// structure that has lost its content is not re-added.
        /// </summary>
        void RefreshPathsForAllStructures()
        {
            var keys = StructuresToPathlineSets.Keys.ToArray();
            foreach (var key in keys)
            {
                OnStructureDeselected(key);
                OnStructureSelected(key);
            }
        }

        /// <summary>
        /// Capsules are rebound without being unbound first; matching references are skipped, and
        /// only new ones are added to each existing list, so the dictionary itself is unchanged
        /// during the loop.
        /// </summary>
        void RefreshPathsForAllMovableObjects()
        {
            foreach (var pair in MoveableObjectToPathlines)
            {
                if (pair.Key)
                {
                    RefreshPathsForMovableObject(pair.Key);
                }
            }
        }

        /// <summary>
        /// Gathers the paths to draw for one structure, keyed by path so each is bound once. There
        /// are three sources: cached warehouse paths from nearby qualifying providers, capsule
        /// commands that start or end here, and moving buildings' position commands. A later source
        /// overwrites an earlier entry for the same path; each path then gets a Default line, plus
        /// a Traveled line while its command runs.
        /// </summary>
        void RefreshPathsForStructure(PCStructureInstance structureInstance)
        {
            Dictionary<PCLogisticPath, (PCAbstractPositionChangeCommand, PCLogisticRequest)> paths =
                new Dictionary<PCLogisticPath, (PCAbstractPositionChangeCommand, PCLogisticRequest)>();

            // Warehouse paths are used only when the structure provides a building whose active
            // function is a request handler provider with a cached warehouse entry.
            if (structureInstance.ProvideBuildingInstance)
            {
                if (structureInstance.ProvideBuildingInstance.ActiveFunction is IPCBuildingFunctionModuleRequestHandlerProvider
                    rhp)
                {
                    var resourceRequestManager = ResourceRequestManager as PCResourceRequestManager;
                    var pathCache = resourceRequestManager.PathCache;
                    if (pathCache.GetWarehouses.TryGetValue(rhp.RequestHandler.GetLogisticRequestReceiver(),
                            out var to))
                    {
                        var providers = resourceRequestManager.GetProviders;

                        foreach (var provider in providers)
                        {
                            if (provider.LogisticPoint.StructureInstance)
                            {
                                // Distance between tile indexes, so tiles (0,0) and (3,4) are 5
                                // apart and pass when WarehouseRange is at least 5.
                                if (Vector2Int.Distance(provider.LogisticPoint.TilePosIndex,
                                        structureInstance.LogisticPoint.TilePosIndex) <=
                                    Defaults.Data.WarehouseRange)
                                {
                                    var receiver = rhp.RequestHandler.GetLogisticRequestReceiver();

                                    // Deposit-building providers are kept only if some deposit
                                    // group meets the receiver's requirements.
                                    if (provider.LogisticPoint.StructureInstance.IsResourceDepositBuilding())
                                    {
                                        var providerDepositInstance =
                                            provider.LogisticPoint.StructureInstance
                                                .GetResourceDepositInstance();
                                        if (!DepositGroupManager.AnyGroupMeetsRequestReceiverRequirements(
                                                providerDepositInstance, receiver))
                                        {
                                            continue;
                                        }
                                    }
                                    else
                                    {
                                        // When the receiver's WorksOnlyWithDedicatedProviders
                                        // contains the provider's RequestsConstrains, the
                                        // provider's dedicated workforce must equal the handler's
                                        // Workforce; otherwise the provider must have none.
                                        // Content that does not implement the interface counts as
                                        // having none.
                                        var dw = (provider.LogisticPoint.StructureInstance
                                            .GetStructureContent() as IPCDedicatedCitizenWorkforceProvider)
                                            ?.DedicatedWorkforce;
                                        var isDedicatedProvider = receiver.WorksOnlyWithDedicatedProviders.Contains(
                                            provider.RequestsConstrains);
                                        if ((!isDedicatedProvider && dw != null) ||
                                            (isDedicatedProvider && dw !=
                                                rhp.RequestHandler.Workforce))
                                        {
                                            continue;
                                        }
                                    }

                                    // Only the provider's first request is checked, and the path
                                    // is kept only when that request's closest receiver is this
                                    // structure's receiver.
                                    var request = provider.Requests.FirstOrDefault();
                                    if (request && resourceRequestManager.GetClosestReceiver(request) == receiver)
                                    {
                                        if (to.Costs.TryGetValue(provider.LogisticPoint, out PCLogisticPath path))
                                        {
                                            paths[path] = (null, provider.Requests.First());

                                            // Missing path-finding data starts a calculation; its
                                            // callback requests a full rebuild, so the line can
                                            // appear once the data exists.
                                            if (!path.ExistPathFindingData)
                                            {
                                                path.Calculate(OnPathCachePathCalculated, false);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }


            // Any capsule command whose path touches the structure is drawn; the request comes
            // from the command's order when there is one.
            foreach (var capsule in AStarCapsule.AStarCapsules)
            {
                var command = capsule.GetCommand();
                if (!command.SafeIsUnityNull())
                {
                    if (!command.LogisticPath)
                    {
                        continue;
                    }

                    PCStructureInstance source = command.LogisticPath.GetSourceStructureInstance();
                    PCStructureInstance destination = command.LogisticPath.GetDestinationStructureInstance();

                    if (source == structureInstance || destination == structureInstance)
                    {
                        paths[command.LogisticPath] = (command, command.Order?.LogisticRequestExecuteCommand?.GetRequest());
                    }
                }
            }

            var content = structureInstance.GetStructureContent();

            var instance = content as PCBuildingInstance;

            // Moving buildings are considered only when the content is a movable building, or a
            // construction whose archetype is a movable building.
            bool isMovableContent = true;

            if (instance == null || !instance.Building.IsMovable)
            {
                var provider = content as IConstructionProductionCycleProvider;
                var building = provider?.GetConstructionArchetype as PCBuilding;

                if (building == null || !building.IsMovable)
                {
                    isMovableContent = false;
                }
            }

            if (isMovableContent)
            {
                foreach (var movableBuildingInstance in BuildingManager.GetState().CreatedStructures.MovingBuildings)
                {
                    var lm = movableBuildingInstance.PositionManager.PositionChangeCommand;

                    if (lm.SafeIsUnityNull())
                    {
                        continue;
                    }

                    PCLogisticPath logisticPath = lm.LogisticPath;

                    bool addToRefresh = !logisticPath.SafeIsUnityNull() &&
                                        (logisticPath.GetSourceStructureInstance() == structureInstance ||
                                         logisticPath.GetDestinationStructureInstance() == structureInstance);

                    bool addPreviousToRefreshPath = false;

                    // The previous path is used when the current one is missing, has no data, or
                    // starts and ends on the same tile, or when an idle command's current path is
                    // its last valuable path. && binds tighter than ||, so the IsRunning test
                    // pairs only with that comparison.
                    if (logisticPath.SafeIsUnityNull() || logisticPath.GetPathFindingData == null ||
                        (!lm.IsRunning && logisticPath == lm.LastValuableLogisticPath ||
                         logisticPath.GetPathFindingData.Start ==
                         logisticPath.GetPathFindingData.End))
                    {
                        PCLogisticPath otherLogisticPath = lm.LastValuableLogisticPath;

                        addPreviousToRefreshPath = !otherLogisticPath.SafeIsUnityNull() &&
                                                   (otherLogisticPath.GetSourceStructureInstance() ==
                                                    structureInstance ||
                                                    otherLogisticPath.GetDestinationStructureInstance() ==
                                                    structureInstance);


                        // An idle command whose last valuable path ends at the tile where the
                        // building now stands draws neither path.
                        if (addPreviousToRefreshPath && !lm.IsRunning &&
                            otherLogisticPath.GetPathFindingData.End == lm.PositionManager.TilePosIndex)
                        {
                            addToRefresh = false;
                            addPreviousToRefreshPath = false;
                        }
                    }

                    if (addToRefresh || addPreviousToRefreshPath)
                    {
                        // The entry is keyed by the current LogisticPath even when only the
                        // previous path qualified. GetOrCreateRefData switches to
                        // LastValuableLogisticPath only when that path has no positive logistic
                        // value.
                        paths[lm.LogisticPath] = (lm, lm.Order?.LogisticRequestExecuteCommand?.GetRequest());
                    }
                }
            }

            foreach (var pair in paths)
            {
                if (pair.Key.SafeIsUnityNull())
                {
                    continue;
                }

                if (pair.Value.Item1 && pair.Value.Item1.IsRunning)
                {
                    BindStructurePathLine(structureInstance,
                        pair.Value.Item1,
                        pair.Key, pair.Value.Item2,
                        EPathLineType.Traveled);
                }

                BindStructurePathLine(structureInstance, pair.Value.Item1, pair.Key, pair.Value.Item2);
            }
        }

        /// <summary>
        /// Every finished cache calculation requests a full rebuild, regardless of which path
        /// finished.
        /// </summary>
        void OnPathCachePathCalculated(PCLogisticPath path)
        {
            DoRefreshAllPaths = true;
        }

        /// <summary>
        /// Binds the capsule's current command path as Default, plus Traveled while the command
        /// runs.
        /// </summary>
        void RefreshPathsForMovableObject(AStarCapsule movableObject)
        {
            List<PCAbstractPositionChangeCommand> objects =
                new List<PCAbstractPositionChangeCommand>();

            var command = movableObject.GetCommand();

            if (!command.SafeIsUnityNull())
            {
                objects.Add(command);
            }

            foreach (var obj in objects)
            {
                if (!obj.SafeIsUnityNull())
                {
                    if (obj.IsRunning)
                    {
                        BindMovableObjectPathLine(movableObject, obj, obj.LogisticPath,
                            obj.Order?.LogisticRequestExecuteCommand?.GetRequest(),
                            EPathLineType.Traveled);
                    }

                    BindMovableObjectPathLine(movableObject, obj,
                        obj.LogisticPath, obj.Order?.LogisticRequestExecuteCommand?.GetRequest());
                }
            }
        }

        /// <summary>
        /// Binding is skipped when the structure already has a reference of this type that matches:
        /// its command is alive and equals command, or its path equals path, or its request is
        /// alive and equals request. Example: same type and path but a different command still
        /// matches, so nothing new is bound.
        /// </summary>
        public void BindStructurePathLine(PCStructureInstance structureInstance, PCAbstractPositionChangeCommand command,
            PCLogisticPath path, PCLogisticRequest request,
            EPathLineType type = EPathLineType.Default)
        {
            PathLineReferenceData data = null;

            if (StructuresToPathlineSets.TryGetValue(structureInstance, out var list))
            {
                data = list.FirstOrDefault(r =>
                {
                    if (r.PathLineType == type)
                    {
                        if (r.Command.SafeIsUnityNull() || r.Command != command)
                            if (r.LogisticPath != path)
                                if (r.LogisticRequest.SafeIsUnityNull() || r.LogisticRequest != request)
                                    return false;
                        return true;
                    }

                    return false;
                });
            }

            // A non-null result is recorded under the structure so deselection can unbind it.
            if (data == null)
            {
                data = GetOrCreateRefData(structureInstance, command, path, request, type);
                if (data != null)
                {
                    AddStructurePathLineSet(structureInstance, data);
                }
            }
        }

        /// <summary>
        /// Same matching rule as BindStructurePathLine, applied to the capsule's list.
        /// </summary>
        public void BindMovableObjectPathLine(AStarCapsule movableObject, PCAbstractPositionChangeCommand command,
            PCLogisticPath path, PCLogisticRequest request,
            EPathLineType type = EPathLineType.Default)
        {
            PathLineReferenceData data = null;

            if (MoveableObjectToPathlines.TryGetValue(movableObject, out var list))
            {
                data = list.FirstOrDefault(r =>
                {
                    if (r.PathLineType == type)
                    {
                        if (r.Command.SafeIsUnityNull() || r.Command != command)
                            if (r.LogisticPath != path)
                                if (r.LogisticRequest.SafeIsUnityNull() || r.LogisticRequest != request)
                                    return false;
                        return true;
                    }

                    return false;
                });
            }

            if (data == null)
            {
                data = GetOrCreateRefData(movableObject, command, path, request, type);
                if (data != null)
                {
                    AddMovableObjectPathLineSet(movableObject, data);
                }
            }
        }

        /// <summary>
        /// First registration also watches the structure's disposal, removing the handler before
        /// adding it; a null refData only registers the structure.
        /// </summary>
        public void AddStructurePathLineSet(PCStructureInstance structureInstance, PathLineReferenceData refData)
        {
            if (!StructuresToPathlineSets.ContainsKey(structureInstance))
            {
                StructuresToPathlineSets.Add(structureInstance, new List<PathLineReferenceData>());
                structureInstance.WorldObjectDisposedListeners -= OnWorldObjectDisposed;
                structureInstance.WorldObjectDisposedListeners += OnWorldObjectDisposed;
            }

            if (refData != null)
                StructuresToPathlineSets[structureInstance].Add(refData);
        }

        /// <summary>
        /// Same as AddStructurePathLineSet but without a disposal listener.
        /// </summary>
        public void AddMovableObjectPathLineSet(AStarCapsule moveableObject, PathLineReferenceData refData)
        {
            if (!MoveableObjectToPathlines.ContainsKey(moveableObject))
            {
                MoveableObjectToPathlines.Add(moveableObject, new List<PathLineReferenceData>());
            }

            if (refData != null)
                MoveableObjectToPathlines[moveableObject].Add(refData);
        }

        private EPathLineType CommandToType(PCAbstractPositionChangeCommand command,
            PCLogisticPoint forPoint)
        {
            EPathLineType type;
            type = EPathLineType.Default;

            if (!command.SafeIsUnityNull())
            {
                if (command.Order)
                {
                    if (!command.IsRunning)
                    {
                        PCStructureContent destinationContent = null;

                        if (command.Order.LogisticPointDestination != null &&
                            command.Order.LogisticPointDestination.StructureInstance)
                        {
                            if (destinationContent =
                                command.Order.LogisticPointDestination.StructureInstance.GetStructureContent())
                            {
                                if (destinationContent.GetStructureType() == EStructureType.DepositSite)
                                {
                                    type = EPathLineType.Supplying;
                                }
                                else if (destinationContent.GetStructureType() == EStructureType.StaticSite)
                                {
                                    type = EPathLineType.Supplying;
                                }
                                else if (destinationContent.GetStructureType() == EStructureType.Heap)
                                {
                                    type = EPathLineType.HeapRemoving;
                                }
                                else if (destinationContent.GetStructureType() == EStructureType.Connecting)
                                {
                                    var destinationBuildingInstance = (destinationContent as PCBuildingInstance);
                                    if (destinationBuildingInstance
                                        .Building.ContainsFunctionOfType(global::PCDataBuildingsModesTuple
                                            .EFunctionType.FarheapDumpsiteHandler))
                                    {
                                        PCStructureInstance startStructure = null;
                                        PCStructureContent startContent = null;
                                        PCLogisticPath path = command.LogisticPath;
                                        if (path.SafeIsUnityNull() || path.GetPathFindingData == null ||
                                            path.GetPathFindingData.Start == path.GetPathFindingData.End)
                                        {
                                            path = command.LastValuableLogisticPath;
                                        }

                                        type = EPathLineType.HeapRemoving;

                                        if (!path.SafeIsUnityNull())
                                        {
                                            if (startStructure = path.GetSourceStructureInstance())
                                            {
                                                if (startContent = startStructure.GetStructureContent())
                                                {
                                                    if (startContent.GetStructureType() ==
                                                        EStructureType.DepositSite ||
                                                        startContent.GetStructureType() ==
                                                        EStructureType.StaticSite)
                                                    {
                                                        type = EPathLineType.Default;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    else if (destinationBuildingInstance
                                        .Building.ContainsFunctionOfType(global::PCDataBuildingsModesTuple
                                            .EFunctionType.FarheapBurialSiteHandler))
                                    {
                                        type = EPathLineType.HeapRemoving;
                                    }
                                    else if (destinationBuildingInstance
                                        .Building.ContainsFunctionOfType(
                                            global::PCDataBuildingsModesTuple.EFunctionType
                                                .DisposalSiteHandler))
                                    {
                                        type = EPathLineType.HeapRemoving;
                                    }
                                    else if (destinationBuildingInstance
                                        .Building.ContainsFunctionOfType(
                                            global::PCDataBuildingsModesTuple.EFunctionType.HouseHandler))
                                    {
                                        type = EPathLineType.CitizenNeed;
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        type = EPathLineType.Traveled;
                    }
                }
            }

            return type;
        }

        /// <summary>
        /// Only sets the flag; the rebuild runs in the next LateUpdate once the game is ready and
        /// not disposing.
        /// </summary>
        public void MarkToRefreshAllPaths()
        {
            DoRefreshAllPaths = true;
        }

        /// <summary>
        /// Requests the cheaper pass in LateUpdate that refreshes only the lines reporting
        /// NeedToRefresh.
        /// </summary>
        public void NotifyIsSomePathlineToRefresh()
        {
            IsSomePathlineToRefresh = true;
        }

        /// <summary>
        /// The argument is ignored: any provider or receiver change triggers a full rebuild.
        /// </summary>
        void OnLogisticRequestChanged(ILogisticPoint request)
        {
            MarkToRefreshAllPaths();
        }

        /// <summary>
        /// The remove-then-add keeps one subscription per provider, and adding a provider
        /// immediately requests a rebuild.
        /// </summary>
        void OnLogisticRequestProviderAdded(PCLogisticRequestProvider provider)
        {
            provider.EventNonSerializedStateChanged -= OnLogisticRequestChanged;
            provider.EventNonSerializedStateChanged += OnLogisticRequestChanged;
            OnLogisticRequestChanged(provider);
        }

        void OnLogisticRequestProviderRemoved(PCLogisticRequestProvider provider)
        {
            provider.EventNonSerializedStateChanged -= OnLogisticRequestChanged;
            OnLogisticRequestChanged(provider);
        }

        /// <summary>
        /// Same pattern for receivers, which expose StateChangedEvent instead.
        /// </summary>
        void OnLogisticRequestReceiverAdded(PCLogisticRequestReceiver receiver)
        {
            receiver.StateChangedEvent -= OnLogisticRequestChanged;
            receiver.StateChangedEvent += OnLogisticRequestChanged;
            OnLogisticRequestChanged(receiver);
        }

        void OnLogisticRequestReceiverRemoved(PCLogisticRequestReceiver receiver)
        {
            receiver.StateChangedEvent -= OnLogisticRequestChanged;
            OnLogisticRequestChanged(receiver);
        }

        /// <summary>
        /// Detaches from the removed line and drops it from PathLines; a null line is simply not
        /// found.
        /// </summary>
        void OnLineRemoved(PCPathLine line)
        {
            if (line != null)
            {
                line.EventPathLineRemoved -= OnLineRemoved;
            }

            PathLines.Remove(line);
        }
    }
}
