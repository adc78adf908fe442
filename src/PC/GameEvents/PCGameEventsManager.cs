/*
 * Turns event assets into live events once their trigger conditions hold, checked every tick after
 * SetUpNewGame registers with the time manager. A due event leaves the pending list, becomes an
 * instance, and goes to the timeouts controller with its tile and timeout. Choices set flags and
 * unlock perks through ApplyChoice, and OnEventFinished takes the instance out of the active list
 * and the controller.
 */
using System.Linq;
using PC.TechTree;
using PC.TerrainGrid;
using UnityEngine;
using Zenject;

namespace PC.GameEvents
{
    /// <summary>
    /// Makes the game events of a new game happen at their tick or flag, hands them to the
    /// timeouts controller to be opened, and applies the choices made.
    /// </summary>
    [CreateAssetMenu(fileName = "PCGameEventsManager", menuName = "PC/GameEvents/GameEventsManager")]
    public class PCGameEventsManager : ScriptableObject, ITimeClient
    {
        [Inject] private ITimeManager TimeManager;
        [Inject] private PCTechTreeManager TechTreeManager;
        [Inject] private PCGameEventsFlagsController FlagsController;
        [InjectOptional] private PCTerrainGridController TerrainGridController;

        [SerializeField] private PCAssetSet<PCGameEventAsset> EventSet = new PCAssetSet<PCGameEventAsset>();

        private PCGameEventsManagerState State;

        public PCGameEventsManagerState GetState()
        {
            // Built lazily, with a timeouts controller that is also listed as an event selection
            // controller.
            if (!State)
            {
                State = CreateInstance<PCGameEventsManagerState>();
                State.TimeoutsController = PCGameEventsTimeoutsController.Create(this);
                State.EventsSelectionControllers.Add(State.TimeoutsController);
            }
            return State;
        }

        /// <summary>
        /// Makes every event of the event set pending, with no choices made and no flags set.
        /// </summary>
        public void SetUpNewGame()
        {
            var state = GetState();
            // Clears the controller, the active events, the chosen IDs and the pending list before
            // refilling pending from the set, so a repeated set-up starts fresh.
            state.TimeoutsController.Clear();
            state.ActiveEventInstances.Clear();
            state.SelectedChoiceIds.Clear();
            state.PendingEvents.Clear();
            state.PendingEvents.AddRange(EventSet.GetAssets());
            FlagsController.ClearFlags();
            TimeManager.RegisterClient(this, 1);
        }

        public void OnTick(int tickFrequency)
        {
            var state = GetState();
            // Iterates a copy because Trigger removes each due event from the pending list.
            foreach (var asset in state.PendingEvents.Where(IsDue).ToList())
            {
                // The event's required flag is consumed through TryUseFlag as the event fires.
                FlagsController.TryUseFlag(asset.Data.RequiredFlag);
                Trigger(asset);
            }
            state.TimeoutsController.AdvanceTimers(tickFrequency);
        }

        /// <summary>
        /// Opens the event to the player; a silent event takes its first available choice at once.
        /// </summary>
        public void ActivateEvent(PCGameEventInstance eventInstance)
        {
            // Availability is refreshed before the event is announced, so listeners see the
            // current choices.
            eventInstance.RefreshChoicesAvailability();
            GetState().RaiseGameEventActivated(eventInstance);
            if (eventInstance.HubAsset.Data.Silent)
            {
                // Takes the first choice marked available; when there is none, or selecting it
                // fails, the event just finishes.
                var choice = eventInstance.ChoicesAvailability.FirstOrDefault(pair => pair.Value).Key;
                if (!choice || !eventInstance.SelectChoice(choice, true, true))
                {
                    eventInstance.Finish();
                }
            }
        }

        /// <summary>
        /// A choice without a required perk is always available.
        /// </summary>
        public bool IsChoiceAvailable(PCGameEventChoiceAsset choice) =>
            string.IsNullOrEmpty(choice.Data.RequiredPerk) || TechTreeManager.IsPerkUnlocked(choice.Data.RequiredPerk);

        public void ApplyChoice(PCGameEventChoiceAsset choice)
        {
            FlagsController.AddFlag(choice.Data.SetFlag);
            var perk = string.IsNullOrEmpty(choice.Data.UnlockPerk) ? null : TechTreeManager.GetPerkById(choice.Data.UnlockPerk);
            if (perk)
            {
                perk.Unlock();
            }
        }

        public void OnEventFinished(PCGameEventInstance eventInstance)
        {
            var state = GetState();
            state.ActiveEventInstances.Remove(eventInstance);
            state.TimeoutsController.OnEventFinished(eventInstance);
            state.RaiseGameEventFinished(eventInstance);
        }

        /// <summary>
        /// An event is due once its tick has come and its flag is set, of those it names.
        /// </summary>
        private bool IsDue(PCGameEventAsset asset)
        {
            var data = asset.Data;
            bool hasFlag = !string.IsNullOrEmpty(data.RequiredFlag);
            // An event needs a tick of 0 or more or a flag, and with both it waits for both.
            // Example: TriggerTick 500 with no flag is due from tick 500, TriggerTick -1 with flag
            // F is due once F is set, and -1 with no flag is never due.
            return (data.TriggerTick >= 0 || hasFlag)
                   && (data.TriggerTick < 0 || TimeManager.GameCurrentTick >= data.TriggerTick)
                   && (!hasFlag || FlagsController.HasFlag(data.RequiredFlag));
        }

        private void Trigger(PCGameEventAsset asset)
        {
            var state = GetState();
            state.PendingEvents.Remove(asset);
            var instance = PCGameEventInstance.Create(this, asset);
            state.ActiveEventInstances.Add(instance);
            // A tile is looked up only when a terrain grid is injected and both coordinates are 0
            // or more; otherwise the controller gets null.
            var tile = TerrainGridController && asset.Data.TileX >= 0 && asset.Data.TileY >= 0
                ? TerrainGridController.GetTile(asset.Data.TileX, asset.Data.TileY)
                : null;
            state.TimeoutsController.AddEvent(instance, tile, asset.Data.TimeoutTicks);
        }
    }
}
