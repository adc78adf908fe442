/*
 * Slides a shared leader-comment panel in and out and points its hook at the leader who owns the
 * current comment. Showing raises EventShow and starts the roll-in animation. Hiding only starts
 * the roll-out animation; the base hide and EventHide happen in ExecuteHide. The comments-history
 * toggle is hidden while the law tree is shown or the event window is active.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using UnityEngine.Events;
using PC.Citizens;

namespace PC.UI
{
    public class PCUITribeLeaderCommentCommonContainerView : PCUIView
    {
        [SerializeField] private UnityEvent<float> EventRollInAnimation;
        [SerializeField] private UnityEvent<float> EventRollOutAnimation;
        
        [SerializeField] private RectTransform ActivePosition;
        [SerializeField] private RectTransform DisabledPosition;
        
        [SerializeField] private RectTransform HookPosition;
        
        [SerializeField] private Toggle CommentsHistoryToggle;
        [SerializeField] private GameObject CommentsHistoryToggleBgObject;

        public UnityEvent EventShow;
        public UnityEvent EventHide;

        private PCCitizenLeader CommentOwnerLeader;
        
        [Inject] private PCUILawTreeManager LawTree;
        [Inject] private PCCitizenManager CitizenManager;


        /// <summary>
        /// Zenject runs this method after field injection, so LawTree is already set when the
        /// listeners attach to its show and hide events.
        /// </summary>
        [Inject]
        private void Initialize()
        {
            LawTree.EventHide.AddListener(HandleLawTreeHidden);
            LawTree.EventShow.AddListener(HandleLawTreeShown);
        }

        /// <summary>
        /// Places the hook horizontally under the given rect and keeps its y and z. For the first
        /// active tribe's leader, x is pushed out by a sixth of itself, so a rect at x 600 puts the
        /// hook at 700. First throws if there are no active tribes.
        /// </summary>
        public void ShowAndAssignLeader(Tuple<PCCitizenLeader, RectTransform> leaderWithRectTransform)
        {
            HookPosition.gameObject.TrySetActive(true);
            
            CommentOwnerLeader = leaderWithRectTransform.Item1;
            
            var hookTransformPosition = HookPosition.position;
            
            var firstTribeLeader = CitizenManager.GetActiveTribesList().First();

            HookPosition.position =
                firstTribeLeader.TribeLeader == CommentOwnerLeader
                ? new Vector3(leaderWithRectTransform.Item2.position.x + leaderWithRectTransform.Item2.position.x /6f, hookTransformPosition.y, hookTransformPosition.z)
                : new Vector3(leaderWithRectTransform.Item2.position.x, hookTransformPosition.y, hookTransformPosition.z);
            
            Show();
        }

        /// <summary>
        /// Repositions the hook like ShowAndAssignLeader but neither changes the owner nor shows
        /// the panel. The first-leader offset depends on the stored owner, not on the leader in the
        /// tuple.
        /// </summary>
        public void ShowHoveredCommentsOwnerHook(Tuple<PCCitizenLeader, RectTransform> leaderWithRectTransform)
        {
            HookPosition.gameObject.TrySetActive(true);
            
            var hookTransformPosition = HookPosition.position;

            var firstTribeLeader = CitizenManager.GetActiveTribesList().First();
            HookPosition.position =
                firstTribeLeader.TribeLeader == CommentOwnerLeader
                ? new Vector3(leaderWithRectTransform.Item2.position.x + leaderWithRectTransform.Item2.position.x /6f, hookTransformPosition.y, hookTransformPosition.z)
                : new Vector3(leaderWithRectTransform.Item2.position.x, hookTransformPosition.y, hookTransformPosition.z);
        }

        public void HideHookVisibility()
        {
            HookPosition.gameObject.TrySetActive(false);
        }
        
        public void HideIfSameLeader(PCCitizenLeader leader)
        {
            if (CommentOwnerLeader == leader)
            {
                Hide();
            }
        }

        public void OnEventWindowShow(bool active)
        {
            ToggleCommentsHistoryButtonVisibility(!active);
        }

        private void HandleLawTreeHidden()
        {
            ToggleCommentsHistoryButtonVisibility(true);
        }

        private void HandleLawTreeShown()
        {
            ToggleCommentsHistoryButtonVisibility(false);
        }

        /// <summary>
        /// Sets the toggle off on every call, whatever visibility is requested.
        /// </summary>
        public void ToggleCommentsHistoryButtonVisibility(bool active)
        {
            CommentsHistoryToggle.isOn = false;
            CommentsHistoryToggle.gameObject.SetActive(active);
            CommentsHistoryToggleBgObject.SetActive(active);
        }

        /// <summary>
        /// Does not deactivate the view; it only starts the roll-out toward DisabledPosition's y.
        /// </summary>
        public override void Hide()
        {
           
            EventRollOutAnimation?.Invoke(DisabledPosition.transform.position.y);
        }

        public void ExecuteHide()
        {
            base.Hide();
            EventHide?.Invoke();
        }

        /// <summary>
        /// Base Show runs before the roll-in starts toward ActivePosition's y.
        /// </summary>
        public override void Show()
        {
            base.Show();
            EventShow?.Invoke();
            EventRollInAnimation?.Invoke(ActivePosition.transform.position.y);
        }
    }
}
