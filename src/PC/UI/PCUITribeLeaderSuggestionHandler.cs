/*
 * Handles the leader avatar during event windows: whether its comment is shown and whether it is
 * highlighted for a suggested choice. A one-shot flag, ShowCommentAfterAnimation, is set by the
 * trigger methods and read by ShowCommentIfMarkedForSpeaking, which asks the comment view for an
 * event comment and then clears the flag. The highlight methods decide whether this leader
 * suggests a choice, either from the leader's highlighted choices for the event or from a list of
 * actor ids. They then set the match and no-match visuals and raise the start or end highlight
 * event. Closing the event window resets the flag, the visuals and the comment.
 */
using UnityEngine;
using VM.MVVM;
using PC.ViewModels;
using PC.Laws;
using PC.GameEvents;
using System.Linq;
using System.Collections.Generic;
using PC.Citizens;
using UnityEngine.Events;
using VM.UI;
using Zenject;
using UnityEngine.UI;

namespace PC.UI
{
    public class PCUITribeLeaderSuggestionHandler : MonoBehaviour
    {
        [SerializeField] private PCCitizenTribeLeaderViewModel TribeLeaderViewModel = null;
        [SerializeField] private PCUITribeLeaderCommentView CommentView = null;
        [SerializeField] private GameObject SuggestionMatchVisualisation = null;
        [SerializeField] private GameObject NoSuggestionMatchVisualisation = null;

        [SerializeField] public UnityEvent EventStartHighlighAnimation = null;
        [SerializeField] public UnityEvent EventEndHighlighAnimation = null;

        [SerializeField] private PCUIEventPCCitizenLeader EventTriggerLeaderForComment = null;
        [SerializeField] private PCUIHUDTribeLeaderButton HUDTribeLeaderButton = null;


        /// <summary>
        /// Set when this leader should speak and cleared after ShowCommentIfMarkedForSpeaking runs,
        /// so each arming gives at most one comment.
        /// </summary>
        private bool ShowCommentAfterAnimation = false;

        /// <summary>
        /// Arms the flag and shows at once, without checking which leader was requested.
        /// </summary>
        public void ShowCommentAndAnimateLeaderAvatar()
        {
            ShowCommentAfterAnimation = true;
            ShowCommentIfMarkedForSpeaking();
        }

        public void InvokeEventTriggerLeaderForComment()
        {
            EventTriggerLeaderForComment?.Invoke(TribeLeaderViewModel.Leader);
        }

        /// <summary>
        /// A click while the comment is shown closes it; otherwise it asks for this leader's
        /// comment.
        /// </summary>
        public void HandleLeaderClickedDuringEvent()
        {
            if (CommentView.IsShown)
            {
                CommentView.InvokeEventCloseCommentClicked();
                return;
            }
            InvokeEventTriggerLeaderForComment();
        }

        /// <summary>
        /// For another leader this hides the comment and disarms the flag. For this leader it shows
        /// at once.
        /// </summary>
        public void ShowCommentAndAnimateLeaderAvatar(PCCitizenLeader leader)
        {
            if (leader != TribeLeaderViewModel.Leader)
            {
                ShowCommentAfterAnimation = false;
                CommentView.HideEventComment();
                return;
            }

            ShowCommentAfterAnimation = true;
            ShowCommentIfMarkedForSpeaking();
        }

        /// <summary>
        /// Only arms or disarms the flag. The comment appears on a later
        /// ShowCommentIfMarkedForSpeaking call.
        /// </summary>
        public void ShowCommentIfSuggestedByLeader(PCCitizenLeader leader)
        {
            if (leader != TribeLeaderViewModel.Leader)
            {
                CommentView.HideEventComment();
                ShowCommentAfterAnimation = false;
                return;
            }

            ShowCommentAfterAnimation = true;
        }

        /// <summary>
        /// The flag is cleared whether or not a comment was shown. ShowEventComment may still show
        /// nothing when there is no advice.
        /// </summary>
        public void ShowCommentIfMarkedForSpeaking()
        {
            if (ShowCommentAfterAnimation)
                CommentView.ShowEventComment();
            ShowCommentAfterAnimation = false;
        }

        public void ShowHighlightIfSuggested(PCEventWithChoiceAsset eventWithChoice)
        {
            if (CheckIfLeaderSuggestsTheChoiceAndVisualise(eventWithChoice))
            {
                SetAvatarVisualsDependingOnSuggestion(true);
                EventStartHighlighAnimation?.Invoke();
            }
            else
            {
                SetAvatarVisualsDependingOnSuggestion(false);
                EventEndHighlighAnimation?.Invoke();
            }
        }

        public bool CheckIfLeaderSuggestsTheChoiceAndVisualise(PCEventWithChoiceAsset eventWithChoice)
        {
            var eventInstance = eventWithChoice.EventInstance;
            var choiceAsset = eventWithChoice.ChoiceAsset;

            // True when the chosen choice asset is among the leader's highlighted choices for that
            // event instance.
            return
            TribeLeaderViewModel.Leader.GetHighlightedChoices(eventInstance).Contains(choiceAsset);
        }

        public void ShowHighlightIfSuggested(List<string> suggestionChoiceActorsIdList)
        {
            if (CheckIfLeaderSuggestsTheChoiceAndVisualise(suggestionChoiceActorsIdList))
            {
                SetAvatarVisualsDependingOnSuggestion(true);
                EventStartHighlighAnimation?.Invoke();
            }
            else
            {
                SetAvatarVisualsDependingOnSuggestion(false);
                EventEndHighlighAnimation?.Invoke();
            }
        }

        public bool CheckIfLeaderSuggestsTheChoiceAndVisualise(List<string> suggestionChoiceActorsIdList)
        {
            // True when this leader's ActorID is in the list of actors suggesting the choice.
            return suggestionChoiceActorsIdList.Contains(TribeLeaderViewModel.Leader.ActorID);
        }

        /// <summary>
        /// Used when the event window closes, so no armed flag, highlight or comment carries over
        /// to the next event.
        /// </summary>
        private void ResetAvatarState()
        {
            ShowCommentAfterAnimation = false;
            DisableSuggestionVisualisation();
            EventEndHighlighAnimation?.Invoke();
            CommentView.HideEventComment();
        }

        public void DisableSuggestionVisualisation()
        {
            SuggestionMatchVisualisation.SetActive(false);
            NoSuggestionMatchVisualisation.SetActive(false);
        }

        private void SetAvatarVisualsDependingOnSuggestion(bool isSuggestionMatchingLeader)
        {
            // The match visual shows only while the avatar toggle is off, and the no-match visual
            // only while it is on. A match with the toggle on leaves both hidden.
            SuggestionMatchVisualisation.SetActive(isSuggestionMatchingLeader && !HUDTribeLeaderButton.LeaderAvatarToggleForEventWindow.isOn);
            NoSuggestionMatchVisualisation.SetActive(!isSuggestionMatchingLeader && HUDTribeLeaderButton.LeaderAvatarToggleForEventWindow.isOn);
        }

        public void HandleEventWindowToggled(bool active)
        {
            // Only closing resets; opening changes nothing here.
            if (!active)
                ResetAvatarState();
        }
    }
}
