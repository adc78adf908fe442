/*
 * Chooses which active tribe leaders react to the event or law being viewed and raises the
 * matching UI events. For a choice, it reports the actor IDs of leaders who highlight that choice.
 * On an event start, it picks one random leader with advice, stores it in LeaderForCommentTrigger
 * and schedules a delayed comment through the coroutine manager; if no leader has advice, it
 * raises EventHideInGameLeaderCommentForEventStart instead. For a law, it searches the leaders in
 * random order for one with law advice. Each event start first cancels any delayed comment still
 * pending.
 */
using PC.Citizens;
using PC.GameEvents;
using System;
using System.Collections.Generic;
using System.Linq;
using PC.Laws;
using UnityEngine;
using Zenject;
using VM.MVVM;

namespace PC.UI
{
    public class PCUILeadersContextCommentsManager : MonoBehaviour
    {
        [Inject] private PCCitizenManager CitizenManager;
        [Inject] private PCCoroutineManager CoroutineManager;
        [Inject] private IUIController UIController;

        [SerializeField] public PCUIEventPCCitizenLeader EventForCommentTrigger;
        [SerializeField] public PCUIEventPCCitizenLeader EventForLawCommentTrigger;

        [SerializeField] public PCUIEventPCCitizenLeader EventForRandomCommentTriggerOnStart;
        [SerializeField] private float DelayForDisplayingFirstEventInSeconds = 5f;

        [SerializeField] public PCCoreEventStringListParameter EventForSuggestionHighlightLeaderList;

        /// <summary>
        /// Handle of the pending delayed comment, or null when none is pending; it is cleared both
        /// when the call runs and when it is cancelled.
        /// </summary>
        Coroutine DelayedFirstEventCoroutine;

        /// <summary>
        /// Leader picked at the latest event start; it is not reset when no leader has advice, so
        /// it can still hold an earlier event's leader.
        /// </summary>
        [field: SerializeField] [MVVMBiding] public PCCitizenLeader LeaderForCommentTrigger { get; set; }

        // is needed for updating in-game leader's comment after event was paused ( initially done for Event Pause Menu Window)
        public Action EventHideInGameLeaderCommentForEventStart;
        PCGameEventInstance _CurrentEventInstance;
        /// <summary>
        /// Returns the event instance stored by the latest
        /// CheckAnyLeaderEventCommentsAndTriggerShow call, or null before the first call.
        /// </summary>
        public PCGameEventInstance ProvideCurrentEventInstance
        {
            get => _CurrentEventInstance;
        }

        /// <summary>
        /// Collects the ActorID of each active tribe's leader whose highlighted choices for this
        /// event include the given choice; the list is raised even when it is empty.
        /// </summary>
        public void CheckIfLeaderSuggestsTheChoiceAndVisualise(PCEventWithChoiceAsset eventWithChoice)
        {
            // ASSIGN SUGGESTED STATES FOR LEADERS
            List<string> leaderIDs = new();

            PCGameEventInstance eventInstance = eventWithChoice.EventInstance;
            PCGameEventChoiceAsset choice = eventWithChoice.ChoiceAsset;

            foreach (PCCitizenTribe tribe in CitizenManager.GetActiveTribes())
            {
                var highlightedChoices = tribe.TribeLeader.GetHighlightedChoices(eventInstance);

                if (highlightedChoices.Contains(choice))
                {
                    leaderIDs.Add(tribe.TribeLeader.ActorID);
                }
            }

            EventForSuggestionHighlightLeaderList.Invoke(leaderIDs);
        }

        public void CheckAnyLeaderEventCommentsAndTriggerShow(PCEventWithChoiceAsset eventWithChoice)
        {
            // Cancelling first stops a comment scheduled for an earlier event from appearing after
            // this one starts.
            CancelDelayedFirstEventCoroutine();

            _CurrentEventInstance = eventWithChoice.EventInstance;

            List<PCCitizenLeader> leaders = new List<PCCitizenLeader>();

            foreach (PCCitizenTribe tribe in CitizenManager.GetActiveTribes())
            {
                if (tribe.TribeLeader.IsThereAnyAdvices(_CurrentEventInstance))
                {
                    leaders.Add(tribe.TribeLeader);
                }
            }

            if (leaders.Count > 0)
            {
                // The int overload of Range excludes its upper bound, so with 3 leaders the index
                // is 0, 1 or 2.
                int rngElementIndex = UnityEngine.Random.Range(0, leaders.Count);
                LeaderForCommentTrigger = leaders.ElementAt(rngElementIndex);

                if (EventForRandomCommentTriggerOnStart != null)
                {
                    DelayedFirstEventCoroutine = CoroutineManager.DelayedCall(DelayForDisplayingFirstEventInSeconds, InvokeEventForRandomCommentTriggerOnStart);
                }
            }
            else
            {
                EventHideInGameLeaderCommentForEventStart?.Invoke();
            }
        }

        private void InvokeEventForRandomCommentTriggerOnStart()
        {
            // If the event window closed during the delay, the comment is dropped, but the handle
            // is still cleared.
            if (UIController.EventWindowActive())
            {
                EventForRandomCommentTriggerOnStart.Invoke(LeaderForCommentTrigger);
            }

            DelayedFirstEventCoroutine = null;
        }

        public void CancelDelayedFirstEventCoroutine()
        {
            if (DelayedFirstEventCoroutine == null)
            {
                return;
            }

            CoroutineManager.CancelCoroutine(DelayedFirstEventCoroutine);
            DelayedFirstEventCoroutine = null;
        }

        /// <summary>
        /// Draws leaders at random without replacement: each draw with no law advice is removed
        /// from the list, so at most one draw per leader checks every leader once. With leaders A,
        /// B and C where only C has advice, the draws could go B (removed), A (removed), C (found).
        /// With no active tribes the loop never runs, and the trigger then receives null, as it
        /// does whenever no leader has advice.
        /// </summary>
        public void CheckPossibleLeaderLawCommentsAndTriggerShow(PCLaw inspectedLaw)
        {
            List<PCCitizenLeader> allTribesLeaders = CitizenManager.GetActiveTribes()
                .Select(x => x.TribeLeader).ToList();
            int leadersCount = allTribesLeaders.Count;

            PCCitizenLeader leaderThatHasCommentsToLaw = null;

            for (int i = 0; i < leadersCount; i++)
            {
                PCCitizenLeader rolledLeader = RollRandomLeaderFromTribeList(allTribesLeaders);

                if (!AnyLawAdvices(rolledLeader, inspectedLaw))
                {
                    allTribesLeaders.Remove(rolledLeader);

                    continue;
                }

                leaderThatHasCommentsToLaw = rolledLeader;

                break;
            }

            if (EventForLawCommentTrigger != null)
            {
                EventForLawCommentTrigger.Invoke(leaderThatHasCommentsToLaw);
            }
        }

        private PCCitizenLeader RollRandomLeaderFromTribeList(List<PCCitizenLeader> tribeLeaderList)
        {
            int rngElementIndex = UnityEngine.Random.Range(0, tribeLeaderList.Count);
            return tribeLeaderList.ElementAt(rngElementIndex);
        }

        /// <summary>
        /// Considers only the advices at the first advice's level and returns true if any of their
        /// texts passes the non-empty check. Levels 2, 2, 1 with texts empty, "x", "y" give true
        /// through the second advice alone. A null or empty advice list gives false.
        /// </summary>
        private bool AnyEventAdvices(PCCitizenLeader leader, PCGameEventInstance eventInstance)
        {
            var advices = leader.GiveAdvicesAbout(eventInstance);

            if (advices != null && advices.Count > 0)
            {
                var adviceLevel = advices[0].Level;

                return advices
                    .Where(advice => advice.Level == adviceLevel)
                    .Select(advice => advice.Text)
                    .ToList()
                    .Any(advice => !advice.IsNullOrEmpty());
            }

            return false;
        }

        /// <summary>
        /// Applies the same first-level rule as AnyEventAdvices to the leader's law advices.
        /// </summary>
        private bool AnyLawAdvices(PCCitizenLeader leader, PCLaw law)
        {
            var advices = leader.GiveAdvicesAboutLaw(law);

            if (advices != null && advices.Count > 0)
            {
                var adviceLevel = advices[0].Level;

                return advices
                    .Where(advice => advice.Level == adviceLevel)
                    .Select(advice => advice.Text)
                    .ToList()
                    .Any(advice => !advice.IsNullOrEmpty());
            }

            return false;
        }
    }
}
