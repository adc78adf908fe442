/*
 * Turns game events into capsule objects in the world. OnEnable subscribes to citizen moves,
 * workplace assignments and visits, and, from each game start, to moving building moves; each
 * event leads to a spawn method that instantiates a prefab under this object, activates it and
 * hands it this spawner and the command or citizen. Capsules are indexed by what they show, so a
 * repeated event reuses the one already there, and RemoveCapsule drops a destroyed capsule from
 * every index. The injected managers are public so capsules can reach them through the spawner.
 */
using System.Collections.Generic;
using PC.Citizens.Needs;
using PC.Citizens;
using PC.Logistics;
using PC.Positions;
using PC.TerrainGrid;
using PC.WorldView;
using UnityEngine;
using Zenject;

namespace PC.UI
{
    /// <summary>
    /// Spawns the capsules that show moves in the world (a citizen walking, a moving building, a
    /// pier transport) from their prefabs when the moves start, the figure of each worker at
    /// its workplace when it is given one and of each visitor at the place it uses; keeps them by
    /// what they show, and gives them the game's managers and views.
    /// </summary>
    public class CapsuleSpawner : MonoBehaviour
    {
        [SerializeField] private PCCitizenAstarCapsule CitizenCapsulePrefab;
        [SerializeField] private PCMovingBuildingCapsule MovingBuildingCapsulePrefab;
        [SerializeField] private PCPierTransportCapsule PierTransportCapsulePrefab;
        [SerializeField] private PCStructureUserCapsule StructureUserCapsulePrefab;

        [Inject] public PCDefaults Defaults { get; private set; }
        [Inject] public IGameManager GameManager { get; private set; }
        [Inject] public PCTimeManager TimeManager { get; private set; }
        [Inject] public PCInput.IInputManager InputManager { get; private set; }
        [Inject] public PCCitizenManager CitizenManager { get; private set; }
        [Inject] public PCBuildingManager BuildingManager { get; private set; }
        [Inject] public PCCitizenNeedsDataManager NeedsDataManager { get; private set; }
        [Inject] public PCCitizensViewController CitizensViewController { get; private set; }
        [Inject] public PCTerrainGridController TerrainGridController { get; private set; }
        [Inject] public PCTerrainGridManager TerrainGridManager { get; private set; }
        [Inject] public PCTerrainGridSelectionController TerrainGridSelectionController { get; private set; }
        [Inject] public PCPathLinesController PathLinesController { get; private set; }
        [Inject] public PCBillboardDefaultsAsset BillboardDefaults { get; private set; }
        [Inject] public PCWorldViewController WorldViewController { get; private set; }
        [Inject] public PCWorldViewConstructor WorldViewConstructor { get; private set; }
        [Inject] public PCExecutorsManager ExecutorsManager { get; private set; }
        /// <summary>
        /// Resolved on first access through LazyInject.
        /// </summary>
        [Inject(Id = EViewType.Default)] public LazyInject<IView> DefaultView { get; private set; }

        /// <summary>
        /// Lookups below treat an entry whose capsule was destroyed as absent, since a destroyed
        /// Unity object tests false.
        /// </summary>
        private readonly Dictionary<PCCitizen, PCCitizenAstarCapsule> CitizenCapsules = new Dictionary<PCCitizen, PCCitizenAstarCapsule>();
        private readonly Dictionary<PCMovingBuildingInstance, PCMovingBuildingCapsule> MovingBuildingCapsules = new Dictionary<PCMovingBuildingInstance, PCMovingBuildingCapsule>();
        /// <summary>
        /// Workers and visitors have separate indexes, so one citizen can have a workplace figure
        /// and a visitor figure at the same time.
        /// </summary>
        private readonly Dictionary<PCCitizen, PCStructureUserCapsule> StructureUserCapsules = new Dictionary<PCCitizen, PCStructureUserCapsule>();
        private readonly Dictionary<PCCitizen, PCStructureUserCapsule> VisitorCapsules = new Dictionary<PCCitizen, PCStructureUserCapsule>();
        /// <summary>
        /// Holds only capsules made by Spawn, including pier transport capsules, which have no
        /// index of their own.
        /// </summary>
        private readonly List<PCBaseCapsule> SpawnedCapsules = new List<PCBaseCapsule>();

        public PCCitizenScheduleManager ScheduleManager => CitizenManager.ScheduleManager;

        private void OnEnable()
        {
            // A missing or destroyed citizen manager leaves citizen events unwatched.
            if (CitizenManager)
            {
                // Each handler is removed before it is added, so repeated enables never subscribe
                // it twice.
                CitizenManager.GetState().EventCitizenPositionChangeStarted -= OnCitizenPositionChangeStarted;
                CitizenManager.GetState().EventCitizenPositionChangeStarted += OnCitizenPositionChangeStarted;
                CitizenManager.GetState().EventCitizenAssignmentChanged -= SpawnStructureUserCapsule;
                CitizenManager.GetState().EventCitizenAssignmentChanged += SpawnStructureUserCapsule;
                CitizenManager.GetState().EventCitizenVisitStarted -= SpawnVisitorCapsule;
                CitizenManager.GetState().EventCitizenVisitStarted += SpawnVisitorCapsule;
            }
            if (GameManager != null)
            {
                GameManager.EventGameStarting -= WatchMovingBuildings;
                // The building state is subscribed when a game is starting rather than here.
                GameManager.EventGameStarting += WatchMovingBuildings;
            }
        }

        /// <summary>
        /// Watches the game's moving buildings setting off; a game's buildings start anew with it.
        /// </summary>
        private void WatchMovingBuildings()
        {
            // Removing first keeps the handler single when the same state is seen at two game
            // starts.
            BuildingManager.GetState().EventMovingBuildingPositionChangeStarted -= OnMovingBuildingPositionChangeStarted;
            BuildingManager.GetState().EventMovingBuildingPositionChangeStarted += OnMovingBuildingPositionChangeStarted;
        }

        private void OnDisable()
        {
            if (CitizenManager)
            {
                CitizenManager.GetState().EventCitizenPositionChangeStarted -= OnCitizenPositionChangeStarted;
                CitizenManager.GetState().EventCitizenAssignmentChanged -= SpawnStructureUserCapsule;
                CitizenManager.GetState().EventCitizenVisitStarted -= SpawnVisitorCapsule;
            }
            if (GameManager != null)
            {
                GameManager.EventGameStarting -= WatchMovingBuildings;
                // The building handler is removed even if no game ever started; removing a handler
                // that was never added does nothing.
                BuildingManager.GetState().EventMovingBuildingPositionChangeStarted -= OnMovingBuildingPositionChangeStarted;
            }
        }

        /// <summary>
        /// Spawns the capsule for the move from the prefab of its kind, unless one shows it already.
        /// </summary>
        public AStarCapsule SpawnCapsule(PCAbstractPositionChangeCommand command)
        {
            switch (command)
            {
                // Moving buildings are keyed by the building that the command's position manager
                // carries.
                case PCMovingBuildingPositionChangeCommand when command.PositionManager is PCMovingBuildingPositionManager buildingPositionManager:
                    var building = buildingPositionManager.MovingBuildingInstance;
                    // An existing capsule is returned as it is, even when it shows an earlier
                    // command; with no prefab and no capsule the result is null.
                    if (GetMovingBuildingCapsule(building) || !MovingBuildingCapsulePrefab)
                    {
                        return GetMovingBuildingCapsule(building);
                    }
                    var buildingCapsule = Spawn(MovingBuildingCapsulePrefab, command);
                    MovingBuildingCapsules[building] = buildingCapsule;
                    return buildingCapsule;
                // The case matches only for a citizen order with a live citizen; any other order
                // falls through to the remaining cases.
                case PCCitizenPositionChangeCommand when command.Order is PCCitizenPositionChangeOrder citizenOrder && citizenOrder.Citizen:
                    // A citizen's capsule is reused only for the very same command; a new move
                    // spawns a new capsule and the index then points to the new one.
                    if (CitizenCapsules.TryGetValue(citizenOrder.Citizen, out var existing) && existing && existing.GetCommand() == command)
                    {
                        return existing;
                    }
                    if (!CitizenCapsulePrefab)
                    {
                        return null;
                    }
                    var citizenCapsule = Spawn(CitizenCapsulePrefab, command);
                    CitizenCapsules[citizenOrder.Citizen] = citizenCapsule;
                    return citizenCapsule;
                // Pier transports are never indexed, so each call spawns another capsule; the case
                // matches only when the prefab is set.
                case PCAbstractPositionChangeCommand when command.Order is PCPierTransportPositionChangeOrder && PierTransportCapsulePrefab:
                    return Spawn(PierTransportCapsulePrefab, command);
                default:
                    // Any other command, such as a citizen command whose order has no citizen,
                    // yields null.
                    return null;
            }
        }

        /// <summary>
        /// Spawns the figure of a citizen given a workplace, unless one shows it already; the
        /// figure goes when the citizen leaves the workforce.
        /// </summary>
        public void SpawnStructureUserCapsule(PCCitizen citizen)
        {
            // Returns early for a citizen without a workplace, a missing prefab, or a citizen
            // whose figure is still alive; && binds tighter than ||, so the lookup and the
            // liveness test go together.
            if (!citizen.Workplace || !StructureUserCapsulePrefab || StructureUserCapsules.TryGetValue(citizen, out var existing) && existing)
            {
                return;
            }
            // Figures made here bypass Spawn, so they are not added to SpawnedCapsules.
            var capsule = Instantiate(StructureUserCapsulePrefab, transform);
            capsule.gameObject.SetActive(true);
            // Indexed before Initialize, so lookups made during initialization already find it.
            StructureUserCapsules[citizen] = capsule;
            capsule.Initialize(this, citizen, citizen.Workplace);
        }

        /// <summary>
        /// Spawns the figure of a citizen coming to use a place of a structure; the figure goes
        /// when the citizen leaves the place.
        /// </summary>
        public void SpawnVisitorCapsule(PCStructureContentUsageSlots usageSlots, PCCitizen citizen)
        {
            // Visitors need no workplace; a citizen that already has a live visitor figure gets no
            // second one, even for other usage slots.
            if (!StructureUserCapsulePrefab || VisitorCapsules.TryGetValue(citizen, out var existing) && existing)
            {
                return;
            }
            var capsule = Instantiate(StructureUserCapsulePrefab, transform);
            capsule.gameObject.SetActive(true);
            VisitorCapsules[citizen] = capsule;
            // The figure gets the usage slots where a worker's figure gets the workplace.
            capsule.Initialize(this, citizen, usageSlots);
        }

        public Transform GetCitizenCapsuleTransform(PCCitizen citizen) =>
            citizen && CitizenCapsules.TryGetValue(citizen, out var capsule) && capsule ? capsule.transform : null;

        public PCMovingBuildingCapsule GetMovingBuildingCapsule(PCMovingBuildingInstance movingBuildingInstance)
        {
            PCMovingBuildingCapsule capsule = null;
            // A null instance skips the lookup, since a Dictionary throws on a null key.
            if (movingBuildingInstance != null)
            {
                MovingBuildingCapsules.TryGetValue(movingBuildingInstance, out capsule);
            }
            // Turns a destroyed capsule into a real null, so callers can use either kind of null
            // test.
            return capsule ? capsule : null;
        }

        public Transform GetMovingBuildingCapsuleWorldTransform(PCMovingBuildingInstance movingBuildingInstance)
        {
            var capsule = GetMovingBuildingCapsule(movingBuildingInstance);
            return capsule ? capsule.transform : null;
        }

        /// <summary>
        /// Forgets a capsule that is destroyed.
        /// </summary>
        public void RemoveCapsule(PCBaseCapsule capsule)
        {
            // Removes the capsule from every index, under whatever key points to it.
            SpawnedCapsules.Remove(capsule);
            Forget(CitizenCapsules, capsule);
            Forget(MovingBuildingCapsules, capsule);
            Forget(StructureUserCapsules, capsule);
            Forget(VisitorCapsules, capsule);
        }

        private static void Forget<TKey, TCapsule>(Dictionary<TKey, TCapsule> capsules, PCBaseCapsule capsule) where TCapsule : PCBaseCapsule
        {
            // A copy is walked because entries are removed inside the loop; every key that maps to
            // the capsule is removed.
            foreach (var pair in new List<KeyValuePair<TKey, TCapsule>>(capsules))
            {
                if (pair.Value == capsule)
                {
                    capsules.Remove(pair.Key);
                }
            }
        }

        private T Spawn<T>(T prefab, PCAbstractPositionChangeCommand command) where T : AStarCapsule
        {
            var capsule = Instantiate(prefab, transform);
            // SetActive(true) makes the copy active even when the prefab is stored inactive.
            capsule.gameObject.SetActive(true);
            // Recorded before Initialize runs.
            SpawnedCapsules.Add(capsule);
            capsule.Initialize(this, command);
            return capsule;
        }

        /// <summary>
        /// The command alone decides which capsule appears; SpawnCapsule finds the citizen again
        /// through the command's order.
        /// </summary>
        private void OnCitizenPositionChangeStarted(PCCitizen citizen, PCAbstractPositionChangeCommand command) => SpawnCapsule(command);

        /// <summary>
        /// The building is found again through the command's position manager.
        /// </summary>
        private void OnMovingBuildingPositionChangeStarted(PCMovingBuildingInstance building, PCAbstractPositionChangeCommand command) => SpawnCapsule(command);
    }
}
