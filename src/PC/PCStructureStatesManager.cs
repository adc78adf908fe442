/*
 * Keeps a set of states for one owner structure and counts deaths there by tribe and cause. It
 * raises paired events only when a state is really added or removed. RefreshStates derives three
 * states from the owner's building: missing workers, recorded deaths and being out of storage
 * range. Recording or clearing deaths calls RefreshStates, so the ResidentsDied state follows the
 * counts with no further call. The death queries feed notifications.
 * GetClosestLogisticRequestReceiver searches the game's storage buildings for the nearest one able
 * to take a request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PC.Citizens;
using PC.Citizens.Needs;
using PC.Logistics;
using VM;

namespace PC
{
    /// <summary>
    /// The states a structure (or a deposit group) is in and the deaths noted at it per tribe
    /// and cause; raises events as states come and go.
    /// </summary>
    public class PCStructureStatesManager : VMSerializableScriptableObject
    {
        /// <summary>
        /// A set, so each state is held at most once and adding it again changes nothing.
        /// </summary>
        private readonly HashSet<PCStructureStateData.StructureState> States = new HashSet<PCStructureStateData.StructureState>();
        /// <summary>
        /// Per tribe, the number of deaths noted for each cause status.
        /// </summary>
        private readonly Dictionary<PCCitizenTribe, Dictionary<PCCitizenStatusInstance, int>> DeathCases = new Dictionary<PCCitizenTribe, Dictionary<PCCitizenStatusInstance, int>>();

        public PCStructureInstance Owner { get; private set; }

        /// <summary>
        /// The structure heading the group this one belongs to, if any.
        /// </summary>
        public PCStructureInstance GroupMainStructure { get; set; }

        public IReadOnlyCollection<PCStructureStateData.StructureState> CurrentStates => States;

        /// <summary>
        /// All four events fire only on a real change. The serialized event comes first, then the
        /// visual refresh one.
        /// </summary>
        public event Action<PCStructureStatesManager, PCStructureStateData.StructureState> StateAdded;
        public event Action<PCStructureStatesManager, PCStructureStateData.StructureState> StateRemoved;
        public event Action<PCStructureStatesManager, PCStructureStateData.StructureState> NonSerializedStateAddedVisualRefreshEvent;
        public event Action<PCStructureStatesManager, PCStructureStateData.StructureState> NonSerializedStateRemovedVisualRefreshEvent;

        public static PCStructureStatesManager Create(PCStructureInstance owner)
        {
            var manager = CreateInstance<PCStructureStatesManager>();
            manager.name = "States";
            manager.Owner = owner;
            return manager;
        }

        public bool HasAnyState() => States.Count > 0;

        public void AddState(PCStructureStateData.StructureState state)
        {
            // HashSet.Add returns false for a state already present, so no event fires twice for
            // the same state.
            if (States.Add(state))
            {
                StateAdded?.Invoke(this, state);
                NonSerializedStateAddedVisualRefreshEvent?.Invoke(this, state);
            }
        }

        public void RemoveState(PCStructureStateData.StructureState state)
        {
            if (States.Remove(state))
            {
                StateRemoved?.Invoke(this, state);
                NonSerializedStateRemovedVisualRefreshEvent?.Invoke(this, state);
            }
        }

        /// <summary>
        /// Lets a caller pass a computed condition. For example, SetState(NoWorkers, false) removes
        /// the state and is silent if it was absent.
        /// </summary>
        public void SetState(PCStructureStateData.StructureState state, bool active)
        {
            if (active)
            {
                AddState(state);
            }
            else
            {
                RemoveState(state);
            }
        }

        /// <summary>
        /// Works out the states that follow from the structure's building: no workers at a
        /// workplace, deaths noted, out of every storage's range.
        /// </summary>
        public void RefreshStates()
        {
            // With no owner or no building, all states stay as they are.
            var building = Owner ? Owner.BuildingInstance : null;
            if (!building)
            {
                return;
            }
            var workforce = building.GetPrimaryWorkforce();
            // Set only for a workforce that has slots and no workers, so buildings without a
            // workforce or slots never get it.
            SetState(PCStructureStateData.StructureState.NoWorkers, workforce && workforce.GetWorkforceSlots() > 0 && workforce.GetTotalWorkforceCount() == 0);
            // Holds while any tribe has a nonzero death count. It clears only after
            // ResetDeathCases empties the counts.
            SetState(PCStructureStateData.StructureState.ResidentsDied, DeathCases.Values.Any(d => d.Values.Sum() > 0));
            SetState(PCStructureStateData.StructureState.NotInStorageRange, !building.IsInRangeOfAnyStorageBuilding());
        }

        /// <summary>
        /// False when the structure is in no group or is the group's main structure.
        /// </summary>
        public bool IsStructureInGroupAndNotMain() => GroupMainStructure && GroupMainStructure != Owner;

        #region Deaths

        public void AddDeathCase(PCCitizenTribe tribe, PCCitizenStatusInstance cause)
        {
            if (!DeathCases.TryGetValue(tribe, out var causes))
            {
                DeathCases[tribe] = causes = new Dictionary<PCCitizenStatusInstance, int>();
            }
            // TryGetValue leaves count at 0 for a new cause, so the first death records 1.
            causes.TryGetValue(cause, out int count);
            causes[cause] = count + 1;
            RefreshStates();
        }

        /// <summary>
        /// The deaths noted are shown once; this forgets them.
        /// </summary>
        public void ResetDeathCases()
        {
            DeathCases.Clear();
            RefreshStates();
        }

        /// <summary>
        /// Hands back the stored inner dictionary itself, or null for a null tribe or one with no
        /// deaths noted.
        /// </summary>
        public Dictionary<PCCitizenStatusInstance, int> GetAllDeathCasesesInTribeForNotification(PCCitizenTribe tribe) =>
            tribe != null && DeathCases.TryGetValue(tribe, out var causes) ? causes : null;

        /// <summary>
        /// Merges the causes across tribes and sums their counts. For example, cause X with 2
        /// deaths in one tribe and 1 in another gives X → 3. Returns null when no deaths are noted.
        /// </summary>
        public Dictionary<PCCitizenStatusInstance, int> GetAllDeathCasesesInAllTribesForNotification() =>
            DeathCases.Count == 0 ? null : DeathCases.Values.SelectMany(d => d).GroupBy(p => p.Key).ToDictionary(g => g.Key, g => g.Sum(p => p.Value));

        public int GetDeathCasesInTribesForNotification(IEnumerable<PCCitizenTribe> tribes) =>
            (tribes ?? DeathCases.Keys).Sum(t => GetAllDeathCasesesInTribeForNotification(t)?.Values.Sum() ?? 0);

        public int GetDeathCasesInAllTribesOnlyByCauseCategoryForNotification(PCCitizenStatusCategoryAsset category) =>
            DeathCases.Values.SelectMany(d => d).Where(p => p.Key.CategoryAsset == category).Sum(p => p.Value);

        #endregion

        /// <summary>
        /// The receiver of the nearest storage that meets the constraint, workers or not with
        /// <paramref name="ignoreWorkers"/>.
        /// </summary>
        public PCLogisticRequestReceiver GetClosestLogisticRequestReceiver(ERequestConstrain constrain, PCLogisticPoint from, bool ignoreWorkers = false)
        {
            // When the owner has no building instance, its structure content is tried as a
            // building. A missing owner gives null.
            var building = Owner ? Owner.BuildingInstance ?? Owner.GetStructureContent() as PCBuildingInstance : null;
            var manager = building ? building.Building.Manager : null;
            if (!manager || !Owner)
            {
                return null;
            }
            // Storages with a structure and a request handler provider are sorted by distance from
            // the owner's visual position. The first non-null receiver wins, checked against the
            // constraint unless ignoreWorkers is set.
            return manager.GetState().CreatedStructures.StorageBuildingInstances
                .Where(s => s.GetStructureInstance() && s.GetFunctionInstanceByType<IPCBuildingFunctionModuleRequestHandlerProvider>() != null)
                .OrderBy(s => UnityEngine.Vector3.Distance(s.VisualPosition, Owner.VisualPosition))
                .Select(s => s.GetFunctionInstanceByType<IPCBuildingFunctionModuleRequestHandlerProvider>().RequestHandler.GetLogisticRequestReceiver())
                .FirstOrDefault(r => r != null && (ignoreWorkers || r.MeetsConstrain(constrain)));
        }
    }
}
