/*
 * Runs the quest chains. A new game builds one quest per asset, keyed by ID, starts the quests
 * that have no predecessor and registers the manager as a time client. Each tick refreshes the
 * conditions of the active quests, drops the map markers of newly fulfilled ones and completes
 * quests whose conditions all hold; completion unlocks the reward perks and starts every quest
 * that names the finished one as its predecessor. All lists live in one lazily created state
 * object that these methods share.
 */
using System.Linq;
using PC.GameEvents;
using PC.Laws;
using PC.TechTree;
using PC.TerrainGrid;
using UnityEngine;
using Zenject;

namespace PC.Quests
{
    /// <summary>
    /// Starts the quests of a new game, checks the started quests' conditions each game tick
    /// unless quests are blocked, and on success grants the reward and starts the quests that follow.
    /// </summary>
    [CreateAssetMenu(fileName = "PCQuestManager", menuName = "PC/Quests/QuestManager")]
    public class PCQuestManager : ScriptableObject, ITimeClient
    {
        [Inject] private ITimeManager TimeManager;
        [Inject] private PCTechTreeManager TechTreeManager;
        [Inject] private PCLawManager LawManager;
        [Inject] private PCGameEventsManager GameEventsManager;
        [Inject] private PCGameEventsFlagsController FlagsController;
        [InjectOptional] private PCTerrainGridController TerrainGridController;

        [SerializeField] private PCAssetSet<PCQuestAsset> QuestSet = new PCAssetSet<PCQuestAsset>();

        private PCQuestManagerState State;

        public PCQuestManagerState GetState()
        {
            // The state and its location controller are created on first use, and again if the
            // state object was destroyed, since a destroyed Unity object tests false.
            if (!State)
            {
                State = CreateInstance<PCQuestManagerState>();
                State.LocationController = CreateInstance<PCQuestsLocationController>();
            }
            return State;
        }

        /// <summary>
        /// Creates the quests of the quest set and starts those that follow no other quest.
        /// </summary>
        public void SetUpNewGame()
        {
            var state = GetState();
            // Markers of quests still active from an earlier game are removed while the instances
            // can still be reached, before the lists are cleared.
            foreach (var instance in state.ActiveQuestInstances)
            {
                state.LocationController.UnregisterLocations(instance.Quest);
            }
            state.QuestsById.Clear();
            state.ActiveQuestInstances.Clear();
            state.SucceededQuestInstances.Clear();
            // A new game always starts with quests unblocked.
            state.QuestsBlocked = false;
            foreach (var asset in QuestSet.GetAssets())
            {
                // Assets sharing an ID overwrite each other; the last one returned by the set
                // wins.
                state.QuestsById[asset.Data.ID] = PCQuest.Create(asset, LawManager);
            }
            // Chain roots are the quests whose PreviousQuest is null or empty; each gets a fresh
            // instance stamped with the current tick.
            foreach (var quest in state.QuestsById.Values.Where(q => string.IsNullOrEmpty(q.Asset.Data.PreviousQuest)).ToList())
            {
                StartQuest(quest);
            }
            TimeManager.RegisterClient(this, 1);
        }

        public void OnTick(int tickFrequency)
        {
            var state = GetState();
            // While quests are blocked, no condition is refreshed and no quest can succeed.
            if (state.QuestsBlocked)
            {
                return;
            }
            // A copy is walked because Succeed removes the instance and may add follow-up quests
            // to the same list. Follow-ups started during this pass are first checked on the next
            // tick.
            foreach (var instance in state.ActiveQuestInstances.ToList())
            {
                foreach (var condition in instance.Conditions)
                {
                    // When Refresh returns true, only that condition's marker is removed and the
                    // fulfilled event is raised for it.
                    if (condition.Refresh(this))
                    {
                        state.LocationController.UnregisterLocations(instance.Quest, condition.ConditionID);
                        state.RaiseQuestConditionFulfilled(condition);
                    }
                }
                // Success is tested after every condition of the quest was refreshed in this pass,
                // so one tick can fulfil the last condition and finish the quest.
                if (instance.IsSucceeded)
                {
                    Succeed(instance);
                }
            }
        }

        public bool IsConditionMet(PCQuestAsset.ConditionDescription condition)
        {
            // Each condition type is answered by the system that owns it; every type not listed is
            // answered by the game event flags controller.
            switch (condition.Type)
            {
                case PCQuestAsset.EConditionType.PerkUnlocked:
                    return TechTreeManager.IsPerkUnlocked(condition.TargetId);
                case PCQuestAsset.EConditionType.LawEstablished:
                    // An unknown law ID counts as not established.
                    return LawManager.TryGetLawById(condition.TargetId, out var law) && law.IsLawInForce;
                case PCQuestAsset.EConditionType.EventChoiceSelected:
                    return GameEventsManager.GetState().SelectedChoiceIds.Contains(condition.TargetId);
                default:
                    return FlagsController.HasFlag(condition.TargetId);
            }
        }

        private void StartQuest(PCQuest quest)
        {
            var state = GetState();
            var instance = PCQuestInstance.Create(quest, TimeManager.GameCurrentTick);
            state.ActiveQuestInstances.Add(instance);
            // Only conditions with both TileX and TileY non-negative get a map marker; a condition
            // with TileX of -1 gets none.
            foreach (var condition in instance.Conditions.Where(c => c.Description.TileX >= 0 && c.Description.TileY >= 0))
            {
                // The terrain grid controller is optional; without it, or when the lookup returns
                // null, the condition simply has no marker.
                var tile = TerrainGridController ? TerrainGridController.GetTile(condition.Description.TileX, condition.Description.TileY) : null;
                if (tile != null)
                {
                    state.LocationController.RegisterLocation(quest, condition.ConditionID, tile, condition.Description.Marker);
                }
            }
            state.RaiseQuestStarted(instance);
        }

        private void Succeed(PCQuestInstance instance)
        {
            var state = GetState();
            var quest = instance.Quest;
            // The instance moves to the succeeded list before rewards and follow-ups, so it is
            // never refreshed again.
            state.ActiveQuestInstances.Remove(instance);
            state.SucceededQuestInstances.Add(instance);
            state.LocationController.UnregisterLocations(quest);
            foreach (var perkId in quest.Asset.Data.RewardPerks)
            {
                var perk = TechTreeManager.GetPerkById(perkId);
                // Reward perk IDs that resolve to no perk are skipped.
                if (perk)
                {
                    perk.Unlock();
                }
            }
            // Listeners hear of the success after the rewards are unlocked and before any
            // follow-up quest starts.
            state.RaiseQuestSucceeded(instance);
            // Every quest whose PreviousQuest equals this quest's ID starts, so one quest can open
            // several branches. A quest named as following a quest that never succeeds is never
            // started.
            foreach (var next in state.QuestsById.Values.Where(q => q.Asset.Data.PreviousQuest == quest.Asset.Data.ID).ToList())
            {
                StartQuest(next);
            }
        }
    }
}
