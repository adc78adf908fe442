/*
 * Owns the runtime tribes and citizens built from the tribe assets and drives them from the time
 * manager once SetUpNewGame has run. Set-up resets the tribes, the workforces and the citizen list
 * in the state object, creates the tribes and their relations, spawns the starting citizens and
 * registers for ticks. Each new citizen is wired to handlers for status changes, moves and death,
 * which forward to the state's events. Tribe traits are switched on when a tribe becomes active
 * and off when it stops. OnTick runs the schedule, citizens, workforces, experience, relations,
 * influence and months in that order.
 */
using System.Collections.Generic;
using System.Linq;
using PC.Citizens.Needs;
using PC.Traits;
using UnityEngine;
using Zenject;

namespace PC.Citizens
{
    /// <summary>
    /// The citizens and tribes of the game. The tribes, ideologies and skills come from data/;
    /// a new game gets each tribe's starting citizens. Holds the citizens per tribe and district,
    /// runs their needs, moves, work schedule and the tribes' relations each tick, raises the
    /// events of births, deaths and assignments, and answers the counts and lookups the UI asks for.
    /// </summary>
    public class PCCitizenManager : ScriptableObject, ITimeClient
    {
        /// <summary>
        /// Tribe assets to instantiate at set-up; empty entries are skipped.
        /// </summary>
        public List<PCCitizenTribeAsset> Tribes = new List<PCCitizenTribeAsset>();
        /// <summary>
        /// Only entries that have an opposing ideology take part in the opposing pairs.
        /// </summary>
        public List<PCCitizenIdeologyAsset> Ideologies = new List<PCCitizenIdeologyAsset>();
        public PCDefaults Defaults;
        /// <summary>
        /// Read directly when statuses are counted or changed and when the rest phase begins, so it
        /// must be set before those run.
        /// </summary>
        public PCCitizenNeedsDataManager NeedsDataManager;
        /// <summary>
        /// The schedule, traits, relation and influence managers are optional: each use is guarded,
        /// and without one its phases, traits, relations or influence are skipped.
        /// </summary>
        public PCCitizenScheduleManager ScheduleManager;
        public PCTraitsManager TraitsManager;
        public PCCitizenTribeRelationManager RelationManager;
        public PCCitizenInfluenceManager InfluenceManager;

        /// <summary>
        /// The part of the work phase an emergency shift adds.
        /// </summary>
        public float EmergencyShiftExtension = 0.3f;

        /// <summary>
        /// Experience a tribe gains a tick for each of its citizens at work.
        /// </summary>
        public int ExperiencePerWorkingCitizen = 1;
        /// <summary>
        /// Length of a month in ticks: a month starts on every tick that is a multiple of it, and
        /// zero or less turns months off.
        /// </summary>
        public int MonthTicks = 3000;

        /// <summary>
        /// Can be absent: then the current tick reads as 0 and the manager never registers for
        /// ticks.
        /// </summary>
        [Inject] private ITimeManager TimeManager;

        /// <summary>
        /// The tribes of the current game, rebuilt by SetUpNewGame in asset order, so the first
        /// asset gives the default tribe.
        /// </summary>
        private readonly List<PCCitizenTribe> TribeInstances = new List<PCCitizenTribe>();
        /// <summary>
        /// Skill and ideology wrappers are made on first request and cached per asset, so each
        /// asset maps to one shared instance; SetUpNewGame does not clear these caches.
        /// </summary>
        private readonly Dictionary<PCCitizenSkillAsset, PCCitizenSkill> Skills = new Dictionary<PCCitizenSkillAsset, PCCitizenSkill>();
        private readonly Dictionary<PCCitizenIdeologyAsset, PCCitizenIdeology> IdeologyInstances = new Dictionary<PCCitizenIdeologyAsset, PCCitizenIdeology>();
        /// <summary>
        /// Workforces register here and are ticked each game tick; set-up empties the list.
        /// </summary>
        private readonly List<PCCitizenWorkforce> Workforces = new List<PCCitizenWorkforce>();
        /// <summary>
        /// District manager that receives citizens when AddCitizens is given none: at set-up, the
        /// starting cluster's, or one made by PCClusterCitizenManager.Create(null).
        /// </summary>
        private PCClusterCitizenManager DefaultClusterCitizenManager;
        /// <summary>
        /// Created on first use by GetState; holds the citizen list, the next citizen ID and the
        /// events the rest of the game listens to.
        /// </summary>
        private PCCitizenManagerState State;

        /// <summary>
        /// The citizen whose slot the player points at, if any.
        /// </summary>
        public PCCitizen HighlightedCitizenSlot { get; set; }

        public PCCitizenManagerState GetState()
        {
            // Created lazily, so callers can reach the state before set-up.
            if (!State)
            {
                State = CreateInstance<PCCitizenManagerState>();
            }
            return State;
        }

        #region Set-up

        /// <summary>
        /// Sets up a new game: the tribes from data/ with their relations, the starting citizens
        /// of each, in the given district (or one of their own until districts exist); then runs
        /// on the game's ticks.
        /// </summary>
        public void SetUpNewGame(PCCluster startingCluster = null)
        {
            // Turns off the previous game's tribe and leader traits before those tribes are
            // dropped, so no trait stays active from an old tribe.
            foreach (var tribe in TribeInstances)
            {
                SetTribeTraitsActive(tribe, false);
            }
            TribeInstances.Clear();
            Workforces.Clear();
            GetState().Citizens.Clear();
            // Restarting at 0 makes the first citizen male, because AddCitizens alternates gender
            // by ID parity.
            GetState().NextCitizenID = 0;
            DefaultClusterCitizenManager = startingCluster ? startingCluster.ClusterCitizenManager : PCClusterCitizenManager.Create(null);
            foreach (var asset in Tribes.Where(t => t))
            {
                TribeInstances.Add(PCCitizenTribe.Create(asset, this));
            }
            if (RelationManager)
            {
                // Relations are built only after every tribe exists.
                RelationManager.CreateRelations(TribeInstances);
            }
            if (InfluenceManager)
            {
                InfluenceManager.SetUpNewGame();
            }
            // Read once and given to the schedule below; without a time manager the game starts at
            // tick 0.
            int tick = TimeManager != null ? TimeManager.GameCurrentTick : 0;
            foreach (var tribe in TribeInstances)
            {
                // Each tribe with a positive starting count arrives at once; a count of zero or
                // less adds nobody, so that tribe stays inactive.
                AddCitizens(tribe, tribe.Asset.Data.StartingCitizens, DefaultClusterCitizenManager);
            }
            if (ScheduleManager)
            {
                ScheduleManager.SetTick(tick);
                // Unsubscribing first keeps OnPhase to a single subscription when set-up runs more
                // than once.
                ScheduleManager.EventPhase -= OnPhase;
                ScheduleManager.EventPhase += OnPhase;
            }
            if (TimeManager != null)
            {
                // Unregistering first avoids a second registration when set-up runs again.
                TimeManager.UnregisterClient(this);
                TimeManager.RegisterClient(this, 1);
            }
        }

        /// <summary>
        /// New citizens of the tribe arrive in the district; a tribe's first citizens make it arrive.
        /// </summary>
        public List<PCCitizen> AddCitizens(PCCitizenTribe tribe, int count, PCClusterCitizenManager clusterCitizenManager)
        {
            var added = new List<PCCitizen>();
            // A count of zero or less adds nobody and, unlike any positive count, does not mark
            // the tribe as arrived.
            if (count <= 0)
            {
                return added;
            }
            // Sampled before the citizens join, so traits switch on only on the change from
            // inactive to active.
            bool wasActive = tribe.IsActive();
            // Called on every positive add, with the current tick, or 0 without a time manager.
            tribe.TribeCitizensManager.Arrive(TimeManager != null ? TimeManager.GameCurrentTick : 0);
            var state = GetState();
            for (int i = 0; i < count; i++)
            {
                // IDs come from the state's counter and are not reused until set-up resets it;
                // even IDs are male and odd ones female, so IDs 0, 1 and 2 give male, female,
                // male.
                int id = state.NextCitizenID++;
                var citizen = PCCitizen.Create(id, id % 2 == 0 ? PCCitizen.EGender.Male : PCCitizen.EGender.Female, tribe, NeedsDataManager);
                state.Citizens.Add(citizen);
                tribe.TribeCitizensManager.AddCitizen(citizen);
                (clusterCitizenManager ? clusterCitizenManager : DefaultClusterCitizenManager).AddCitizen(citizen);
                citizen.StatusManager.EventStatusAdded += OnCitizenStatusChanged;
                citizen.StatusManager.EventStatusRemoved += OnCitizenStatusChanged;
                // The lambda captures this citizen so the handler knows whose move began; the
                // event argument is ignored.
                citizen.PositionManager.EventNonSerializedStartingPositionChange += _ => OnCitizenPositionChangeStarting(citizen);
                citizen.EventDeath += OnCitizenDeath;
                added.Add(citizen);
                // Announced per citizen, before the tribe's traits are updated for the whole
                // batch.
                state.RaiseCitizenBorn(citizen);
            }
            if (!wasActive && tribe.IsActive())
            {
                SetTribeTraitsActive(tribe, true);
            }
            return added;
        }

        #endregion

        #region Lookups

        public List<PCCitizenTribe> GetTribes() => TribeInstances;

        /// <summary>
        /// Filters on every call and returns a new list each time.
        /// </summary>
        public List<PCCitizenTribe> GetActiveTribes() => TribeInstances.Where(t => t.IsActive()).ToList();

        public List<PCCitizenTribe> GetActiveTribesList() => GetActiveTribes();

        /// <summary>
        /// Earliest arrival first; OrderBy is stable, so tribes that arrived on the same tick keep
        /// their data order.
        /// </summary>
        public List<PCCitizenTribe> GetActiveTribesListSortedByArriveTick() =>
            GetActiveTribes().OrderBy(t => t.TribeCitizensManager.ArriveTick).ToList();

        /// <summary>
        /// The first tribe in data order, or null before set-up.
        /// </summary>
        public PCCitizenTribe GetDefaultTribe() => TribeInstances.FirstOrDefault();

        public PCCitizenTribe FindTribe(string id) => TribeInstances.FirstOrDefault(t => t.GetId() == id);

        public bool TryGetTribeById(string id, out PCCitizenTribe tribe)
        {
            tribe = FindTribe(id);
            // True only when a tribe with that ID exists; the out value is null otherwise.
            return tribe;
        }

        public IEnumerable<PCCitizen> GetAllCitizens() => GetState().Citizens;

        public PCCitizenSkill GetSkill(PCCitizenSkillAsset asset)
        {
            if (!Skills.TryGetValue(asset, out var skill))
            {
                Skills[asset] = skill = PCCitizenSkill.Create(asset);
            }
            return skill;
        }

        public PCCitizenIdeology GetIdeology(PCCitizenIdeologyAsset asset)
        {
            if (!IdeologyInstances.TryGetValue(asset, out var ideology))
            {
                IdeologyInstances[asset] = ideology = new PCCitizenIdeology(asset);
            }
            return ideology;
        }

        /// <summary>
        /// Each ideology of data/ with the one it stands against, each pair once.
        /// </summary>
        public Dictionary<PCCitizenIdeology, PCCitizenIdeology> GetOpposingIdeologiesByIdeologies()
        {
            var pairs = new Dictionary<PCCitizenIdeology, PCCitizenIdeology>();
            foreach (var asset in Ideologies.Where(i => i && i.OpposingIdeology))
            {
                var ideology = GetIdeology(asset);
                var opposing = GetIdeology(asset.OpposingIdeology);
                // Keeps one entry per pair: with the list A, B where A opposes B and B opposes A,
                // A stores A to B, and B is skipped because its opposing A is already a key.
                if (!pairs.ContainsKey(opposing))
                {
                    pairs[ideology] = opposing;
                }
            }
            return pairs;
        }

        /// <summary>
        /// For each status some citizen of an active tribe has, how many have it; for the
        /// statuses of deaths, the deaths not yet dismissed.
        /// </summary>
        public Dictionary<PCCitizenStatusInstance, int> GetCitizenStatusCountsInActiveTribesByStatus()
        {
            var counts = new Dictionary<PCCitizenStatusInstance, int>();
            var activeTribes = GetActiveTribes();
            // Counts are keyed by status instance, one per citizen holding it; citizens of
            // inactive tribes are not counted.
            foreach (var status in activeTribes.SelectMany(t => t.Citizens).SelectMany(c => c.StatusManager.Statuses))
            {
                counts.TryGetValue(status, out int count);
                counts[status] = count + 1;
            }
            var mortality = NeedsDataManager.StatusCategoriesAssetSet.MortalityCategory;
            int deaths = activeTribes.Sum(t => t.TribeCitizensManager.CitizenDeathsCountForNotification);
            if (mortality && deaths > 0)
            {
                // Every status of the mortality category gets the summed deaths of active tribes,
                // replacing any count gathered above; with no deaths or no mortality category,
                // those statuses keep their earlier count or stay absent.
                foreach (var status in NeedsDataManager.GetStatusInstancesByCategory(mortality))
                {
                    counts[status] = deaths;
                }
            }
            return counts;
        }

        /// <summary>
        /// The statuses, the worst problems first, then by category.
        /// </summary>
        public List<PCCitizenStatusInstance> ConvertCitizenStatusInstancesToSortedList(List<PCCitizenStatusInstance> statuses) =>
            statuses.OrderByDescending(s => s.ProblemTier).ThenBy(s => s.CategoryAsset ? s.CategoryAsset.Data.ID : string.Empty).ThenBy(s => s.GetId()).ToList();

        public void ResetCitizenDeathsForNotification()
        {
            foreach (var tribe in TribeInstances)
            {
                // Clears each tribe's count of deaths awaiting notification, which the status
                // counts report for the mortality category.
                tribe.TribeCitizensManager.ResetDeathsForNotification();
            }
        }

        /// <summary>
        /// The idle citizens who can work for the provider: those of its district, all when it has none.
        /// </summary>
        public IEnumerable<PCCitizen> GetIdleCitizensFor(IWorkforceProvider provider)
        {
            var building = provider as PCBuildingInstance;
            // Only a building inside a cluster limits the search; any other provider, or a
            // building outside a cluster, gets every idle citizen of the game.
            var cluster = building && building.ClusterInfo && building.ClusterInfo.Cluster ? building.ClusterInfo.Cluster.ClusterCitizenManager : null;
            return cluster ? cluster.IdleCitizens : GetState().Citizens.Where(c => c.IsIdle());
        }

        #endregion

        #region Changes

        /// <summary>
        /// No duplicate check: a workforce registered twice is ticked twice.
        /// </summary>
        public void RegisterWorkforce(PCCitizenWorkforce workforce) => Workforces.Add(workforce);

        public void OnCitizenAssignmentChanged(PCCitizen citizen)
        {
            // Tells the citizen's district its idle count changed before the state announces the
            // new assignment.
            if (citizen.ClusterCitizenManager)
            {
                citizen.ClusterCitizenManager.RaiseIdleCitizenCountChanged();
            }
            GetState().RaiseCitizenAssignmentChanged(citizen);
        }

        public void SetLeaderTraitsActive(PCCitizenLeader leader, bool active)
        {
            if (!leader || !TraitsManager)
            {
                return;
            }
            foreach (var trait in leader.GetTraits())
            {
                // A leader's traits stay off while its tribe is inactive, whatever is asked.
                TraitsManager.SetTraitActive(trait, active && leader.Tribe.IsActive());
            }
        }

        /// <summary>
        /// Switches the tribe's own traits and its leader's traits together; called at set-up, when
        /// a tribe becomes active, and when its last citizen dies.
        /// </summary>
        private void SetTribeTraitsActive(PCCitizenTribe tribe, bool active)
        {
            if (!TraitsManager)
            {
                return;
            }
            foreach (var trait in tribe.GetOwnTraits())
            {
                TraitsManager.SetTraitActive(trait, active);
            }
            SetLeaderTraitsActive(tribe.TribeLeader, active);
        }

        private void OnCitizenStatusChanged(PCCitizenStatusManager statusManager, PCCitizenStatusInstance status)
        {
            // Any status change announces the owner's tribe; changes in the sickness category also
            // raise the sick-citizen event.
            GetState().RaiseCitizenStatusChanged(statusManager.Owner.Tribe);
            if (status.CategoryAsset && status.CategoryAsset == NeedsDataManager.StatusCategoriesAssetSet.SicknessCategory)
            {
                GetState().RaiseSickCitizenChanged();
            }
        }

        /// <summary>
        /// The rest phase begins: every citizen starts to rest, before anything else hears of it.
        /// </summary>
        private void OnPhase(string phase)
        {
            // Other phases are ignored here; the end of the work phase is handled in OnTick.
            if (phase == ScheduleManager.RestPhaseName)
            {
                foreach (var citizen in GetState().Citizens)
                {
                    citizen.NeedManager.StartActivity(NeedsDataManager.ActivityAssetSet.RestActivityAsset);
                }
            }
        }

        private void OnCitizenPositionChangeStarting(PCCitizen citizen)
        {
            // The command is read now, and the handler unsubscribes itself on its first start, so
            // each move is reported once.
            var command = citizen.PositionManager.PositionChangeCommand;
            void OnStarted(Positions.PCAbstractPositionChangeCommand started)
            {
                command.EventStarted -= OnStarted;
                GetState().RaiseCitizenPositionChangeStarted(citizen, started);
            }
            command.EventStarted += OnStarted;
        }

        private void OnCitizenDeath(PCCitizen citizen)
        {
            // Unsubscribes first, so a repeated death event for the same citizen is not handled
            // again.
            citizen.EventDeath -= OnCitizenDeath;
            var state = GetState();
            state.Citizens.Remove(citizen);
            // Sampled after the game list drops the citizen but before its tribe does, so traits
            // switch off only when this death empties the tribe.
            bool wasActive = citizen.Tribe.IsActive();
            citizen.Tribe.TribeCitizensManager.RemoveDeadCitizen(citizen);
            if (citizen.ClusterCitizenManager)
            {
                citizen.ClusterCitizenManager.RemoveCitizen(citizen);
            }
            if (wasActive && !citizen.Tribe.IsActive())
            {
                SetTribeTraitsActive(citizen.Tribe, false);
            }
            // Announced last, once the citizen is out of the game list, its tribe and its
            // district.
            state.RaiseCitizenDied(citizen);
        }

        #endregion

        /// <summary>
        /// A game tick: the day's phase, the citizens' needs and moves, the work shifts, the tribes'
        /// experience, the relations, the influence and the start of each month.
        /// </summary>
        public void OnTick(int tickFrequency)
        {
            int tick = TimeManager != null ? TimeManager.GameCurrentTick : 0;
            // Sampled before the schedule moves to this tick, so the end of a work phase is caught
            // on the tick it happens.
            bool wasWorkPhase = ScheduleManager && ScheduleManager.IsWorkPhase();
            if (ScheduleManager)
            {
                ScheduleManager.SetTick(tick);
                if (wasWorkPhase && !ScheduleManager.IsWorkPhase())
                {
                    // Example: a 1000-tick work phase and an EmergencyShiftExtension of 0.3 give a
                    // 300-tick emergency shift, which goes to every workforce.
                    int shiftTicks = Mathf.RoundToInt(ScheduleManager.GetPhaseTicks(ScheduleManager.WorkPhaseName) * EmergencyShiftExtension);
                    // A copy, so the list can change while workforces handle the end of the shift.
                    foreach (var workforce in Workforces.ToList())
                    {
                        workforce.OnWorkPhaseEnded(shiftTicks);
                    }
                }
            }
            // Iterates a copy because a citizen who dies during its tick is removed from the list
            // by OnCitizenDeath.
            foreach (var citizen in GetState().Citizens.ToList())
            {
                citizen.NeedManager.Tick();
                citizen.PositionManager.Tick();
            }
            foreach (var workforce in Workforces.ToList())
            {
                workforce.OnTick();
            }
            foreach (var tribe in GetActiveTribes())
            {
                // Only citizens at a workplace whose work is not stopped count; for example, 5
                // such citizens at 1 experience each give 5.
                tribe.TribeExperience.AddExperience(ExperiencePerWorkingCitizen * tribe.Citizens.Count(c => c.IsInWorkplace() && !c.Workplace.IsWorkStopped));
            }
            if (RelationManager)
            {
                RelationManager.OnTick(tick);
            }
            if (InfluenceManager)
            {
                InfluenceManager.OnTick(tick, GetActiveTribes().Sum(t => t.Citizens.Count));
            }
            // With the default 3000, ticks 3000, 6000 and so on start a month for every tribe,
            // active or not; the check on MonthTicks keeps the modulo from dividing by zero.
            if (MonthTicks > 0 && tick % MonthTicks == 0)
            {
                foreach (var tribe in TribeInstances)
                {
                    tribe.TribeCitizensManager.StartNewMonth();
                }
            }
        }
    }
}
