using System.Collections.Generic;
using System.Linq;
using PC.TechTree;
using PC.TerrainGrid;
using UnityEngine;
using Zenject;

namespace PC.Logistics
{
    /// <summary>
    /// Logistics, read from data/: the roads the player can lay and the default one, the path
    /// finding, how many logistic actions may run at once and the texts of carriers' work (the
    /// reach of explorations and the pace of carriers come from the game's defaults). It keeps the road chosen to build,
    /// the road demolition mode, the road tiles ordered, the ladders of platforms and the paths,
    /// worked out again when roads change, and the receivers of storages and camps.
    /// </summary>
    public class PCLogisticManager : PCManagerWithState<PCLogisticManagerState>
    {
        public List<PCLogisticRoad> Roads = new List<PCLogisticRoad>();
        public PCLogisticRoad DefaultLogisticRoad;
        public PCPathFinding PathFinding;
        public PCResourceManager ResourceManager;
        public PCBuildingManager BuildingManager;
        public PCDefaults Defaults;
        public bool CreateWallsAroundPlatforms = true;
        public int MaxLogisticActions = 5;
        public int DefaultPriority = 1;
        public int MaxPriority = 3;

        /// <summary>
        /// The most of a resource a carrier takes on one trip.
        /// </summary>
        public int ResourcesPerTrip = 1;

        /// <summary>
        /// The text key describing a carrier's work, by the kind of request.
        /// </summary>
        public Dictionary<string, string> RequestDescriptionKeys = new Dictionary<string, string>();

        [InjectOptional] private PCTechTreeManager InjectedTechTreeManager;
        [InjectOptional] private PCResourceRequestManager ResourceRequestManager;

        private readonly HashSet<PCStructureInstance> PlatformsToRefreshLadders = new HashSet<PCStructureInstance>();
        private int RecalculatePathsLocks;
        private bool PathsToRecalculate;

        public PCTechTreeManager TechTreeManager => InjectedTechTreeManager;

        /// <summary>
        /// How far (in tiles) an exploration clears the fog.
        /// </summary>
        public int ExplorationRange => Defaults.Data.ExplorationRange;

        /// <summary>
        /// The logistic distance a carrier walks in one logistic tick.
        /// </summary>
        public int LogisticPointsPerTick => Mathf.Max(1, Mathf.RoundToInt(Defaults.LogisticPointsPerLogisticTick));

        /// <summary>
        /// The game ticks of one logistic tick.
        /// </summary>
        public int TicksPerLogisticTick => Mathf.Max(1, Mathf.RoundToInt(Defaults.BaseTicksPerLogisticTick));

        public PCLogisticRoad ChosenLogisticRoadToBuild { get; private set; }
        public bool IsRoadDeconstructionModeEnabled { get; private set; }

        /// <summary>
        /// Sets up a new game: the roads, no logistic action under way, and the watch over
        /// constructions to count road tiles and refresh ladders and paths.
        /// </summary>
        public void SetUpNewGame()
        {
            ResetState();
            GetState().MaxLogisticActions = MaxLogisticActions;
            ChosenLogisticRoadToBuild = null;
            IsRoadDeconstructionModeEnabled = false;
            PlatformsToRefreshLadders.Clear();
            foreach (var road in Roads.Where(r => r))
            {
                road.Initialize(this);
            }
            if (BuildingManager)
            {
                BuildingManager.GetState().EventConstructionCommandCreated -= OnConstructionCommandCreated;
                BuildingManager.GetState().EventConstructionCommandCreated += OnConstructionCommandCreated;
                BuildingManager.GetState().EventConstructionMaterialsTaken -= OnConstructionMaterialsTaken;
                BuildingManager.GetState().EventConstructionMaterialsTaken += OnConstructionMaterialsTaken;
                BuildingManager.GetState().EventDeconstructionCommandCreated -= OnDeconstructionCommandCreated;
                BuildingManager.GetState().EventDeconstructionCommandCreated += OnDeconstructionCommandCreated;
                BuildingManager.GetState().EventConstructionCommandDisposed -= OnRoadsChanged;
                BuildingManager.GetState().EventConstructionCommandDisposed += OnRoadsChanged;
                BuildingManager.GetState().EventBuildingInstanceCreated -= OnBuildingInstanceCreated;
                BuildingManager.GetState().EventBuildingInstanceCreated += OnBuildingInstanceCreated;
            }
            if (TechTreeManager)
            {
                TechTreeManager.GetState().EventPerkUnlocked -= OnPerkUnlocked;
                TechTreeManager.GetState().EventPerkUnlocked += OnPerkUnlocked;
            }
        }

        #region Receivers

        /// <summary>
        /// A storage or camp gives its request handler the receiver its carriers work for,
        /// reaching as far as its function's range.
        /// </summary>
        private void OnBuildingInstanceCreated(PCBuildingInstance building)
        {
            var structure = building.GetStructureInstance();
            if (!(building.ActiveFunction is IPCBuildingFunctionModuleRequestHandlerProvider provider) || provider.RequestHandler == null || !structure)
            {
                return;
            }
            var receiver = PCLogisticRequestReceiver.Create(structure.LogisticPoint, provider.RequestHandler.Workforce, building.GetRangeByFunction(building.ActiveFunction.Function));
            GetState().RegisterReceiver(receiver);
            provider.RequestHandler.SetLogisticRequestReceiver(receiver);
        }

        #endregion

        #region Roads

        public Dictionary<string, PCLogisticRoad> GetAllRoads() => Roads.Where(r => r && r.Asset).ToDictionary(r => r.GetAssetID());

        public bool TryGetLogisticRoad(string id, out PCLogisticRoad road)
        {
            road = string.IsNullOrEmpty(id) ? null : Roads.FirstOrDefault(r => r && r.Asset && r.GetAssetID() == id);
            return road;
        }

        /// <summary>
        /// Chooses the road to lay (null: none); construction mode turns on or off with it.
        /// </summary>
        public void ChooseRoadToBuild(PCLogisticRoad road)
        {
            bool wasChosen = ChosenLogisticRoadToBuild;
            ChosenLogisticRoadToBuild = road;
            if (road)
            {
                GetState().NotifyConstructionModeOn(road);
            }
            else if (wasChosen)
            {
                GetState().NotifyConstructionModeOff();
            }
        }

        /// <summary>
        /// Turns road demolition on or off; with <paramref name="leaveConstructionMode"/> turning it
        /// on drops the road chosen to build.
        /// </summary>
        public void SetRoadDeconstructionMode(bool enabled, bool leaveConstructionMode)
        {
            IsRoadDeconstructionModeEnabled = enabled;
            if (enabled && leaveConstructionMode && ChosenLogisticRoadToBuild)
            {
                ChooseRoadToBuild(null);
            }
        }

        /// <summary>
        /// A construction placed: a road counts toward the road price; the carriers bringing its
        /// materials will report to its provider.
        /// </summary>
        private void OnConstructionCommandCreated(PCConstructionCommand command)
        {
            if (command && command.GetBuildableArchetype() is PCLogisticRoad road)
            {
                GetState().AddToRoadPriceCounter(road, 1);
            }
            if (command is PCConstructionProductionCycleCommand construction && ResourceRequestManager != null && construction.GetMaterials())
            {
                construction.ConstructionRequestProvider = PCLogisticRequestProvider.Create(construction.LogisticPoint, ERequestConstrain.Global);
                ResourceRequestManager.RegisterProvider(construction.ConstructionRequestProvider);
            }
        }

        /// <summary>
        /// A construction took its materials from the stock: they are asked to be carried to it,
        /// a request for each resource.
        /// </summary>
        private void OnConstructionMaterialsTaken(PCConstructionCommand command)
        {
            if (command is PCConstructionProductionCycleCommand { ConstructionRequestProvider: { } provider } construction)
            {
                foreach (var pair in construction.GetMaterials().ValueByResource.Where(p => p.Value > 0))
                {
                    provider.AddRequest<PCLogisticRequestResource>().Setup(pair.Key, pair.Value, true, ResourcesPerTrip);
                }
            }
        }

        /// <summary>
        /// A demolition started: its products go back to the stock when it ends, so the carriers
        /// taking them report to a provider of no requests.
        /// </summary>
        private void OnDeconstructionCommandCreated(PCDeconstructionCommand command)
        {
            if (command is PCDeconstructionProductionCycleCommand deconstruction)
            {
                deconstruction.ConstructionRequestProvider = PCLogisticRequestProvider.Create(deconstruction.LogisticPoint, ERequestConstrain.Global);
            }
        }

        private void OnRoadsChanged(PCConstructionCommand command)
        {
            if (command is PCConstructionProductionCycleCommand { ConstructionRequestProvider: { } provider } && ResourceRequestManager != null)
            {
                ResourceRequestManager.UnregisterProvider(provider);
                provider.DisposeRequests();
            }
            if (command && command.GetBuildableArchetype() is PCLogisticRoad road)
            {
                if (road.IsPlatform() && command.GetStructureInstance())
                {
                    PlatformsToRefreshLadders.Add(command.GetStructureInstance());
                }
                RecalculatePaths();
            }
        }

        private void OnPerkUnlocked(PCTechTreePerk perk)
        {
            foreach (var road in Roads.Where(r => r))
            {
                road.RefreshPerkLock();
            }
        }

        #endregion

        #region Paths

        public void LockRecalculatePahts() => RecalculatePathsLocks++;

        /// <summary>
        /// Ends a lock; with the last one gone the paths wait for are worked out again.
        /// </summary>
        public void UnlockRecalculatePahts()
        {
            RecalculatePathsLocks = Mathf.Max(0, RecalculatePathsLocks - 1);
            if (RecalculatePathsLocks == 0 && PathsToRecalculate)
            {
                RecalculatePaths();
            }
        }

        /// <summary>
        /// Works every path out again, or later while locked.
        /// </summary>
        public void RecalculatePaths()
        {
            if (RecalculatePathsLocks > 0)
            {
                PathsToRecalculate = true;
                return;
            }
            PathsToRecalculate = false;
            var paths = GetState().Paths;
            paths.RemoveAll(p => !p);
            foreach (var path in paths.ToList())
            {
                path.Calculate(null, true);
            }
        }

        /// <summary>
        /// Finds the ladders of the platforms built or demolished since the last call: the edge
        /// tiles of a platform next to ground too far below or above to walk; then paths are
        /// worked out again.
        /// </summary>
        public void RefreshPlatformStructuresToRefreshLadders()
        {
            if (PlatformsToRefreshLadders.Count == 0)
            {
                return;
            }
            var ladders = GetState().LadderTiles;
            foreach (var platform in PlatformsToRefreshLadders.Where(p => p))
            {
                foreach (var tile in platform.OccupiedTiles)
                {
                    ladders.Remove(tile);
                    if (tile.IsPlatformTile() && tile.GetHorizontalAndVerticalNeighborTiles().Any(n => PCTerrainGridTile.IsLadderBetweenTiles(tile, n)))
                    {
                        ladders.Add(tile);
                    }
                }
            }
            PlatformsToRefreshLadders.Clear();
            RecalculatePaths();
        }

        #endregion
    }
}
