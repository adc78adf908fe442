/*
 * Manages the leader-change module. Each time the module is enabled, it waits until the view model
 * is set and then scrolls the carousel to the tribe's current leader. Accepting tries to make the
 * carousel's selected candidate the leader and, on success, raises the core event and clears the
 * toggles. It also keeps at most one comment view shown by hiding the previous one.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using VM;
using PC.Citizens;
using PC.Extensions;

namespace PC.UI
{
    public class PCUITribesLeaderChangeModuleHandler : MonoBehaviour
    {
        [SerializeField] private PCTribeChangeLeaderViewModel _WindowViewModel;
        [SerializeField] private ToggleGroup LeaderSelectToggles;
        [SerializeField] private VMEventVoid CoreEventTribeLeaderChangedByPlayer;
        [SerializeField] private PCUIHorizontalCarousel Carousel;

        private PCUITribeLeaderCommentView CurrentComment;

        public void AcceptLeaderSelect()
        {
            if (!_WindowViewModel)
            {
                return;
            }

            // The toggles are cleared only when the change succeeds and the event asset is
            // assigned.
            if (_WindowViewModel.Tribe.TribeLeaderManager.TryChangeTribeLeader(GetSelectedLeader()))
            {
                if(CoreEventTribeLeaderChangedByPlayer != null)
                {
                    CoreEventTribeLeaderChangedByPlayer.Invoke();
                    LeaderSelectToggles.SetAllTogglesOff();
                }
            }
        }

        private void OnEnable()
        {
            StartCoroutine(SetCarouselToCurrentLeaderDelayed());
        }

        /// <summary>
        /// WaitUntil checks IsVMSet once per frame, so the scroll happens only after the view model
        /// has candidates and a tribe.
        /// </summary>
        private IEnumerator SetCarouselToCurrentLeaderDelayed()
        {
            yield return new WaitUntil(_WindowViewModel.IsVMSet);
            SetCarouselToCurrentLeader();
        }
        /// <summary>
        /// Scrolls only when the current leader is among the candidates, using its position in
        /// LeaderCandidates as the carousel index.
        /// </summary>
        private void SetCarouselToCurrentLeader()
        {
            if (Carousel != null && _WindowViewModel.LeaderCandidates.Contains(_WindowViewModel.Tribe.TribeLeader))
            {
                Carousel.RefreshItems();
                Carousel.ScrollToSelectedItemDelayed(_WindowViewModel.LeaderCandidates.IndexOf(_WindowViewModel.Tribe.TribeLeader));
            }
        }

        public PCCitizenLeader GetSelectedLeader()
        {
            return _WindowViewModel.CandidateSelectedOnCarousel;
        }

        public void OnCommentShown(PCUITribeLeaderCommentView comment)
        {
            // A comment that is shown again stays visible; only a different, still-enabled comment
            // is hidden.
            if (CurrentComment && CurrentComment != comment && CurrentComment.enabled)
            {
                CurrentComment.Hide();
            }
            CurrentComment = comment;
        }

        public void OnTribeChangedInWindow(PCCitizenTribe tribe)
        {
            if (_WindowViewModel.Tribe)
            {
                this.SetCarouselToCurrentLeader();
            }
        }
    }
}
