/*
 * Shows this leader's advice on the law selected in the law tree, through the shared comment view,
 * and handles the comment indicator during law tree use. Injection subscribes it to the law tree's
 * show and hide events, and OnDestroy removes those listeners. A request for a leader comment
 * either shows this leader's favored law advice with an auto-hide timer, or, for another leader,
 * hides the comment and only updates the indicator.
 */
using PC.Citizens;
using PC.ViewModels;

using System.Linq;

using UnityEngine;

using Zenject;

namespace PC.UI
{
    public class PCUITribeLeaderLawCommentHandler : MonoBehaviour
    {
        [SerializeField] private PCUITribeLeaderCommentView CommentView = null;
        [SerializeField] private PCCitizenTribeLeaderViewModel TribeLeaderViewModel = null;
        [SerializeField] private Animator CommentButtonIndicatorAnimator = null;

        [Inject] private PCUILawTreeManager LawTree = null;
        [Inject] private PCDefaults Defaults = null;
        [Inject] private PCCoroutineManager CoroutineManager = null;
        /// <summary>
        /// The pending auto-hide for a law comment, cancelled before every reschedule and whenever
        /// the tree hides.
        /// </summary>
        private Coroutine HidingCoroutine = null;

        private GameObject CommentButtonIndicator => CommentButtonIndicatorAnimator.gameObject;
        private PCCitizenLeader ThisLeader => TribeLeaderViewModel.Leader;

        [Inject]
        private void Initialize()
        {
            LawTree.EventHide.AddListener(HandleLawTreeHidden);
            LawTree.EventShow.AddListener(HandleLawTreeShown);
        }

        /// <summary>
        /// The indicator is kept while an event window is open.
        /// </summary>
        private void HandleLawTreeHidden()
        {
            CoroutineManager.CancelCoroutine(HidingCoroutine);
            CommentView.HideEventComment();
            if (!CommentView.IsEventWindowActive)
            {
                CommentButtonIndicator.SetActive(false);
            }
        }

        private void HandleLawTreeShown()
        {
            CommentView.HideEventComment();
            CommentButtonIndicator.SetActive(false);
        }

        public void OnLawNodeToggleChanged(bool active)
        {
            if (!active)
            {
                CommentButtonIndicator.SetActive(false);
                CommentView.HideEventComment();
            }
        }

        /// <summary>
        /// Does nothing when the active node has no law. For another leader's request it hides this
        /// comment but still shows whether this leader has advice on the law.
        /// </summary>
        public void ShowLawCommentOnRequestByLeader(PCCitizenLeader leader)
        {
            var law = LawTree.GetLawFromActiveNode();
            if (!law)
                return;

            if (leader != ThisLeader) //Suggestion of other leader
            {
                CoroutineManager.CancelCoroutine(HidingCoroutine);
                CommentView.HideEventComment();
                ActivateCommentIndicator(ThisLeader.IsThereAnyAdvicesAboutLaw(law));
                return;
            }
            GetLawCommentAndShow(law);
        }

        private void GetLawCommentAndShow(Laws.PCLaw inspectedLaw)
        {
            if (!inspectedLaw)
                return;

            ActivateCommentIndicator(ThisLeader.IsThereAnyAdvicesAboutLaw(inspectedLaw));

            // Uses the same selection as the comment view: advices whose Level equals the first
            // advice's Level. No advice hides the comment.
            var advices = ThisLeader.GiveAdvicesAboutLaw(inspectedLaw);
            if (advices is null || advices.Count <= 0)
            {
                CommentView.HideEventComment();
                return;
            }

            var level = advices[0].Level;

            var response = advices.Where(advice => advice.Level == level).Select(advice => advice.Text).ToList();

            // Shows the first non-empty text among them, or null if every text is empty.
            CommentView.ShowLawComment(response.FirstOrDefault(advice => !advice.IsNullOrEmpty()));
            CoroutineManager.CancelCoroutine(HidingCoroutine);
            // Hides the comment after SecondsPerCommentSnippet unless a new request or a law tree
            // hide cancels it first.
            HidingCoroutine = CoroutineManager.DelayedCall(Defaults.SecondsPerCommentSnippet, CommentView.Hide, true);
        }

        private void ActivateCommentIndicator(bool active)
        {
            CommentButtonIndicator.SetActive(active);
            if (active)
                CommentButtonIndicatorAnimator.Play("CommentIconAnimation");
        }

        private void OnDestroy()
        {
            LawTree.EventHide.RemoveListener(HandleLawTreeHidden);
            LawTree.EventShow.RemoveListener(HandleLawTreeShown);
        }
    }
}
