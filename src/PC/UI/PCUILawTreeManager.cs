using Junkhive.Audio;
using PC.Citizens;
using PC.Extensions;
using PC.Laws;
using PC.ViewModels;
using Sirenix.OdinInspector;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using VM.UI;
using Zenject;

namespace PC.UI
{
    /// <summary>
    /// Manages the law tree in the PC game.
    /// Inherits from PCUIViewExpanded.
    /// </summary>
    public class PCUILawTreeManager : PCUIViewExpanded
    {
        /// <summary>
        /// Event that is raised when the view is toggled.
        /// </summary>
        public Action<bool> ToggleView;

        /// <summary>
        /// Event that is raised when a law tree is opened.
        /// </summary>
        public UnityEventLawParameter LawTreeOpened;

        /// <summary>
        /// The current inspected law.
        /// </summary>
        public PCLaw CurrentInspectedLaw => DefaultNodeToggle.GetComponent<PCUILawTreeNode>().Law;

        /// <summary>
        /// The toggle for the default node.
        /// </summary>
        [SerializeField]
        public Toggle DefaultNodeToggle;

        /// <summary>
        /// The toggle for the background.
        /// </summary>
        [SerializeField]
        public Toggle BackgroundToggle;

        /// <summary>
        /// The toggle group for the law nodes.
        /// </summary>
        [SerializeField]
        private ToggleGroup ToggleGroup;

        /// <summary>
        /// The view for the law tree properties.
        /// </summary>
        [SerializeField]
        private PCUILawTreePropertiesView LawTreeProperties;

        /// <summary>
        /// The rect transform of the scrollable content.
        /// </summary>
        [SerializeField]
        private RectTransform ScrollableContent;

        /// <summary>
        /// The law manager view model.
        /// </summary>
        [SerializeField]
        private PCLawManagerViewModel LawManagerViewModel;

        /// <summary>
        /// The label for the influence points value.
        /// </summary>
        [SerializeField]
        private TextMeshProUGUI InfluenceLabel;

        /// <summary>
        /// The branches camera controller.
        /// </summary>
        [SerializeField]
        private GameObject BranchesCameraController;

        /// <summary>
        /// The invoker for the right button down event.
        /// </summary>
        [SerializeField]
        private PCUIInvokeButtonClickWithMouseRightButtonDown RightButtonDownInvoker;
        
        /// <summary>
        /// The law manager for the law tree.
        /// </summary>
        private PCLawManager LawManager;

        /// <summary>
        /// Flag indicating if a refresh is marked.
        /// </summary>
        private bool MarkedForRefresh = false;

        /// <summary>
        /// The start position of the scrollable content.
        /// </summary>
        private Vector2 ScrollableContentStartPosition;

        /// <summary>
        /// The audio snapshot changed event for the core.
        /// </summary>
        [Inject(Id = "CoreEventAudioSnapshotChanged")]
        private PCCoreEventStringParameter CoreEventAudioSnapshotChanged;

        /// <summary>
        /// The citizen influence manager.
        /// </summary>
        [Inject]
        private PCCitizenInfluenceManager CitizenInfluenceManager;

        /// <summary>
        /// Zenject calls this at injection time. The five law events are subscribed here and
        /// removed again in Uninstall.
        /// </summary>
        [Inject]
        private void Initialize(PCLawManager lawManager)
        {
            LawManager = lawManager;

            LawManager.GetState().EventLawEstablished += Refresh;
            LawManager.GetState().EventLawSuspension += Refresh;
            LawManager.GetState().EventLawRetrieval += Refresh;
            // This event passes a list of tribes, so it uses the two-argument Refresh overload,
            // which ignores the list.
            LawManager.GetState().EventLawTribeSelectionChanged += Refresh;
            LawManager.GetState().EventNonSerializedLawRevoke += Refresh;
            
            // The start position is recorded in unscaled units. Show later multiplies it by the
            // current localScale, so zoom must not change it.
            ScrollableContentStartPosition = ScrollableContent.anchoredPosition;
            ToggleGroup.SetAllTogglesOff(true);
        }

        /// <summary>
        /// The UI root's OnDestroy calls this too, because OnDestroy never runs on a law tree that
        /// was never shown.
        /// </summary>
        public override void Uninstall()
        {
            if (LawManager != null)
            {
                LawManager.GetState().EventLawEstablished -= Refresh;
                LawManager.GetState().EventLawSuspension -= Refresh;
                LawManager.GetState().EventLawRetrieval -= Refresh;
                LawManager.GetState().EventLawTribeSelectionChanged -= Refresh;
                LawManager.GetState().EventNonSerializedLawRevoke -= Refresh;
            }
            base.Uninstall();
        }

        /// <summary>
        /// Called when the object is destroyed.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();
            // Nodes may already be gone during teardown, hence the null check.
            Nodes?.Clear();
        }

        /// <summary>
        /// Refreshes the law tree with the specified law and list of tribes.
        /// </summary>
        /// <param name="law">The law to refresh.</param>
        /// <param name="tribes">The list of tribes.</param>
        private void Refresh(PCLaw law, List<PCCitizenTribe> tribes)
        {
            Refresh(law);
        }

        /// <summary>
        /// Refreshes the influence label.
        /// </summary>
        private void RefreshInfluenceLabel()
        {
            // Replace the {X} in the text we created with the number of influence points
            Dictionary<string, string> replacements = new Dictionary<string, string>
            {
                { "InfluencePointsValue", CitizenInfluenceManager.Influence.ToString() },
            };

            InfluenceLabel.text = LocalizationStaticKeys.LAW_InfluencePointsLabel.GetTranslationFromId(replacements);
        }

        /// <summary>
        /// This list is filled only through RegisterNode, which each node calls from its own
        /// Initialize.
        /// </summary>
        private List<PCUILawTreeNode> Nodes = new List<PCUILawTreeNode>();

        /// <summary>
        /// Registers a law tree node in the law tree manager.
        /// </summary>
        /// <param name="node">The node to register.</param>
        public void RegisterNode(PCUILawTreeNode node)
        {
            Nodes.Add(node);

            ToggleGroup.RegisterToggle(node.Toggle);
            // Nodes can register during the same frame as other nodes, so the refresh is put off
            // until LateUpdate. That way all the nodes registered that frame are refreshed once.
            MarkedForRefresh = true;
        }
        
        /// <summary>
        /// Refreshes the law tree view.
        /// </summary>
        /// <param name="law">The law to set as the main object.</param>
        private void Refresh(PCLaw law = null)
        {
            RefreshNodes();

            LawTreeProperties.Refresh();

            RefreshInfluenceLabel();
        }

        /// <summary>
        /// Refreshes the nodes in the law tree.
        /// </summary>
        public void RefreshNodes()
        {
            // Nodes with no law in the state are dropped first, because Node.Refresh reads
            // Law.Established without a null check.
            RemoveUnusedNodes();
            foreach (var node in Nodes)
            {
                node.Refresh();
            }
        }

        private void RemoveUnusedNodes()
        {
            // The loop goes backwards so RemoveAt does not shift indices that are still to be
            // visited.
            for (int i = Nodes.Count - 1; i >= 0; i--)
            {
                if (Nodes[i].Law == null)
                {
                    Nodes.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Establishes a law and refreshes the nodes if the law is successfully established.
        /// </summary>
        /// <param name="law">The law to establish.</param>
        public void EstablishLaw(PCLaw law)
        {
            // The node refresh runs only when establishing succeeds. The LawEstablished
            // subscription also triggers a full Refresh.
            if (law.TryToEstablish(null, false, false))
            {
                RefreshNodes();
            }
        }

        /// <summary>
        /// Suspends the specified law.
        /// </summary>
        /// <param name="law">The law to be suspended.</param>
        public void SuspendLaw(PCLaw law)
        {
            law.TrySuspend(null, true);
            // The refresh is delayed by 0.1 s of unscaled time, so it still runs while the game is
            // paused by this panel.
            LeanTween.delayedCall(0.1f, RefreshNodes).setIgnoreTimeScale(true);
        }

        /// <summary>
        /// Retrieves the specified law and refreshes the nodes after a delay.
        /// </summary>
        /// <param name="law">The law to retrieve.</param>
        public void RetrieveLaw(PCLaw law)
        {
            law.TryRetrieve(null);
            LeanTween.delayedCall(0.1f, RefreshNodes).setIgnoreTimeScale(true);
        }

        /// <summary>
        /// Called every frame after all Update functions have been called.
        /// </summary>
        public void LateUpdate()
        {
            // The flag is cleared before the refresh, so a node that registers during RefreshNodes
            // schedules a fresh pass for the next frame.
            if (MarkedForRefresh)
            {
                MarkedForRefresh = false;
                RefreshNodes();
            }
        }

        /// <summary>
        /// Shows the law tree manager.
        /// </summary>
        public override void Show()
        {
            // Show is ignored while a window transition is playing, and nothing is queued for
            // later.
            if (TransitionAnimationWindow &&
                PCWindowTransitionEffect.Instance.IsDuringAnimation)
            {
                return;
            }

            // This subscription is paired with the removal in Hide. Calling Show twice without
            // Hide adds the handler twice.
            CitizenInfluenceManager.EventNonSerializedInfluenceChanged += RefreshInfluenceLabel;

            ToggleView?.Invoke(true);
            ToggleGroup.SetAllTogglesOff(true);

            // For example, a start position of (100, 50) at a scale of (2, 2) puts the content at
            // (200, 100).
            ScrollableContent.anchoredPosition = ScrollableContentStartPosition * ScrollableContent.localScale;

            // Telemetry and the pause audio snapshot fire only on a real open, not when Show is
            // called again while the panel is visible.
            if (!IsShown)
            {
                CallPanelToggleEventInTelemetry("Law Tree Panel", true);
                CoreEventAudioSnapshotChanged.Invoke("Pause");
            }

            base.Show();
            Refresh();

            // The camera controller is turned on one frame later. Hide turns it off again.
            StartCoroutine(DelayedBranchesCameraControllerEnable());

            if (PCUIController.Instance != null) PCUIController.Instance.HideDefaultTooltip();
        }

        /// <summary>
        /// Coroutine for enabling the branches camera controller after a delay.
        /// </summary>
        /// <returns>An IEnumerator used for delaying the coroutine.</returns>
        IEnumerator DelayedBranchesCameraControllerEnable()
        {
            yield return null;
            BranchesCameraController.TrySetActive(true);
        }

        /// <summary>
        /// Chooses the last node in the law tree based on the current toggle group configuration.
        /// </summary>
        /// <remarks>
        /// This method checks if there are any active toggles in the toggle group that are not equal to the default node toggle.
        /// If there are, it sets the default node toggle to the first active toggle.
        /// Then, it sets the default node toggle's isOn property to true.
        /// It retrieves the law associated with the default node toggle and checks if it is valid.
        /// If the law is valid, it sets the inspected law in the law manager view model and invokes the LawTreeOpened event.
        /// </remarks>
        private void ChooseLastNode()
        {
            // If some other toggle is active, it becomes the default, so reopening returns to the
            // last selected node.
            if (ToggleGroup.ActiveToggles().Any(toggle => toggle != DefaultNodeToggle))
            {
                DefaultNodeToggle = ToggleGroup.ActiveToggles().First();
            }

            DefaultNodeToggle.isOn = true;
            PCLaw law = DefaultNodeToggle.GetComponent<PCUILawTreeNode>()?.Law;
            // The toggle is still switched on when it has no law node, but nothing is inspected
            // and no event is raised.
            if (!law)
            {
                return;
            }

            LawManagerViewModel.SetInspectedLaw(law);
            LawTreeOpened?.Invoke(law);
        }

        /// <summary>
        /// Opens the law tree manager view with a focus on a specific law.
        /// </summary>
        /// <param name="law">The law to be focused on.</param>
        public void ShowLawTreeWithLawFocus(PCLaw law)
        {
            // Unlike Show, this skips the transition guard, the telemetry and audio on opening,
            // and the influence subscription.
            ToggleView?.Invoke(true);
            ToggleGroup.SetAllTogglesOff(true);

            ScrollableContent.anchoredPosition = ScrollableContentStartPosition * ScrollableContent.localScale;

            base.Show();
            Refresh();

            ChooseTargetNode(law);

            StartCoroutine(DelayedBranchesCameraControllerEnable());
        }

        /// <summary>
        /// Chooses the target node based on the given law and selects it.
        /// If the target node cannot be determined, it selects the last node.
        /// </summary>
        /// <param name="law">The law associated with the target node.</param>
        private void ChooseTargetNode(PCLaw law)
        {
            Toggle targetNode = GetNodeForTargetLaw(law);
            // A law with no node under the ToggleGroup falls back to the last or default node.
            if (!targetNode)
            {
                ChooseLastNode();
                return;
            }

            targetNode.isOn = true;
            LawManagerViewModel.SetInspectedLaw(law);
            LawTreeOpened?.Invoke(law);

            if (ScrollableContent)
            {
                PCUIUtils.CenterTreeViewOnTargetNode(targetNode, ScrollableContent, 0, 0);
            }
        }

        /// <summary>
        /// Retrieves the law associated with the active node in the law tree manager view.
        /// </summary>
        /// <returns>The law associated with the active node, or null if no law found.</returns>
        public PCLaw GetLawFromActiveNode()
        {
            Toggle activeToggle = ToggleGroup.ActiveToggles().FirstOrDefault();
            if (!activeToggle)
            {
                return null;
            }

            PCUILawTreeNode parent = activeToggle.GetComponent<PCUILawTreeNode>();
            if (!parent)
            {
                return null;
            }

            return parent.Law;
        }

        /// <summary>
        /// Retrieves the node corresponding to the target law.
        /// </summary>
        /// <param name="targetLaw">The law to find the node for.</param>
        /// <returns>The node corresponding to the target law, or null if not found.</returns>
        private Toggle GetNodeForTargetLaw(PCLaw targetLaw)
        {
            // This searches the hierarchy under the ToggleGroup, including inactive children,
            // rather than the Nodes list. If two nodes share a law, the first one found wins.
            return ToggleGroup.GetComponentsInChildren<Toggle>().FirstOrDefault(node =>
                node.GetComponent<PCUILawTreeNode>()?.Law == targetLaw);
        }

        /// <summary>
        /// Hides the law tree view.
        /// </summary>
        public override void Hide()
        {
            if (TransitionAnimationWindow &&
                PCWindowTransitionEffect.Instance.IsDuringAnimation)
            {
                return;
            }

            // The IsShown check stops a second Hide from unsubscribing, sending telemetry and
            // marking laws as seen again.
            if (!IsShown)
            {
                return;
            }

            CitizenInfluenceManager.EventNonSerializedInfluenceChanged -= RefreshInfluenceLabel;

            if (BackgroundToggle)
            {
                BackgroundToggle.isOn = true;
            }

            ToggleView?.Invoke(false);

            base.Hide();
            CallPanelToggleEventInTelemetry("Law Tree Panel", false);

            // All laws can be viewed, are not new and can be established, are now flag as seen by player.
            string reason = null;
            // Every asset that has a state entry and can be established now is marked as seen by
            // the player. The reason string is shared across the loop and its text is not used.
            foreach (PCLawAsset asset in LawManager.GetLawAssetSet().GetAssets())
            {
                if (LawManager.GetState().LawsById.TryGetValue(asset.Data.ID, out PCLaw law)
                    && !law.GetIsSeenByPlayer && law.CanBeEstablished(ref reason, null, false))
                {
                    law.SetIsSeenByPlayer(true);
                }
            }

            CoreEventAudioSnapshotChanged.Invoke("Default");
            BranchesCameraController.TrySetActive(false);
        }

        /// <summary>
        /// Resets the cooldown of the PC Law Manager by calling the ZeroCooldown method in its state.
        /// </summary>
        public void ZeroCooldown()
        {
            LawManager.GetState().ZeroCooldown();
        }

        /// <summary>
        /// Handles the cancel button click event.
        /// </summary>
        protected override void OnCancelButton()
        {
            // Cancel first closes the properties panel and clears the selection. Only a second
            // cancel closes the tree.
            if (LawTreeProperties.IsShown)
            {
                if (BackgroundToggle)
                {
                    BackgroundToggle.isOn = true;
                }

                LawTreeProperties.Hide();
            }
            else
            {
                base.OnCancelButton();
            }
        }

        /// <summary>
        /// Handles the event when the onboarding sequence is shown.
        /// Disables the HideOnEscape property and the RightButtonDownInvoker component.
        /// </summary>
        public void HandleOnboardingSequenceShown()
        {
            // While onboarding runs, both Escape and the right mouse button are blocked from
            // closing the panel.
            HideOnEscape = false;
            RightButtonDownInvoker.enabled = false;
        }

        /// <summary>
        /// Handles the event when the onboarding sequence is finished.
        /// </summary>
        public void HandleOnboardingSequenceFinished()
        {
            RightButtonDownInvoker.enabled = true;
            HideOnEscape = true;
        }
    }
}
