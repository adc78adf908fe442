/*
 * Runs the tech tree window: once the game is ready it raises the initializing and initialized
 * events around centering the view on the default node toggle. RegisterNode collects node views
 * into a list and the toggle group, and sets a flag so that LateUpdate refreshes them all in one
 * pass. Show and ShowTechTreeWithPerkFocus restore the start scroll position, show the base view,
 * refresh the nodes and enable the branches camera controller one frame later. Focusing a perk may
 * first activate its category; ChooseTargetNode then selects the toggle, informs the view model
 * and listeners, and centers the view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using Zenject;
using PC.ContentLock;
using PC.ViewModels;
using PC.Onboarding;
using System.Collections;
using PC.Quests;
using PC.TechTree;
using VM;
using UnityEngine;
using UnityEngine.UI;

namespace PC.UI
{
public class PCUITechTreeManager : PCUIViewExpanded
{
    public event Action EventTechTreeInitializing;

    public event Action EventTechTreeInitialized;
    public Action<bool> ToggleView;
    
    public UnityEventTechTreePerkParameter TechTreeOpened;
    
    public UnityEvent RefreshBuildingPanelAfterPerkUnlockedEvent;
    
    [SerializeField] public Toggle DefaultNodeToggle;
    [SerializeField] public Toggle BackgroundToggle;
    
    [Inject] private PCContentLockManager ContentLockManager;
    [Inject] private IGameManager GameManager;
    [Inject(Id = "CoreEventAudioSnapshotChanged")] private PCCoreEventStringParameter CoreEventAudioSnapshotChanged;
    [Inject] private PCQuestManager QuestManager;
    [Inject] private PCOnboardingSequenceManager OnboardingSequenceManager;

    [SerializeField] private ToggleGroup ToggleGroup;

    [SerializeField] private RectTransform ScrollableContent;
    [SerializeField] private RectTransform TechTreeRectTransform;

    [SerializeField] private PCTechTreeManagerViewModel TechTreeManagerViewModel;

    [SerializeField] private PCTechTreePerkViewModel TechTreePerkPropertiesViewModel;

    [SerializeField] private PCUIZoomableScrollRect ContentScrollRect;
    
   [SerializeField] private PCUIDOTweenTechTreeTransitionsAnimator WindowTransitionAnimator;

    [SerializeField] private PCTechTreePerkAsset DefaultNodeAsset;
    [SerializeField] private bool FocusOnDefaultNode;
    
    [SerializeField] public PCTechTreePerk FocusNode = null;
    
    [SerializeField]
    [Range(-1, 1)] float PercentageOffsetForPerkFocusX = 0.2f;
    
    [SerializeField]
    [Range(-1, 1)] float PercentageOffsetForPerkFocusY = 0.1f;
    
    [SerializeField] private GameObject BranchesCameraController;
    [SerializeField] private PCUIInvokeButtonClickWithMouseRightButtonDown RightButtonDownInvoker;

    /// <summary>
    /// Assigned only by the injected Initialize; Hide reads its perk set and state.
    /// </summary>
    private PCTechTreeManager TechTreeManager;
    /// <summary>
    /// Set by RegisterNode and cleared by LateUpdate, so several registrations in one frame lead to
    /// a single refresh.
    /// </summary>
    private bool MarkedForRefresh = false;
    private List<PCUITechTreeNode> Nodes = new List<PCUITechTreeNode>();

    private Vector2 ScrollableContentStartPosition;

    [SerializeField] private VMEventVoid EventTechTreePerkUnlockedByPlayer;
    [SerializeField] private VMEventVoid EventTechTreeQuestPerkUnlockedByPlayer;
    
    [SerializeField] private PCTechTreeWindowViewModel TechTreeWindowViewModel;
    
    /// <summary>
    /// The perk that was inspected before a jump made through
    /// ShowTechTreeWithPerkFocusFromOtherPerk; it is cleared on return, on Hide and in Uninstall.
    /// </summary>
    private PCTechTreePerk PreviousPerk = null;

    [Inject]
    private void Initialize(PCTechTreeManager techTreeManager)
    {
        TechTreeManager = techTreeManager;
        // Captured once here; both show paths write it back, so each opening starts from the same
        // scroll offset.
        ScrollableContentStartPosition = ScrollableContent.anchoredPosition;
        
        // Subscribes if the game is not ready yet, and runs the handler at once otherwise.
        if (!GameManager.IsGameReadyToPlay())
        {
            GameManager.EventGameReadyToPlay += OnGameReadyToPlay;
        }
        else
            OnGameReadyToPlay();
    }

    public override void Uninstall()
    {
        if(GameManager != null)
        {
            GameManager.EventGameReadyToPlay -= OnGameReadyToPlay;
        }
        ToggleView = null;
        TechTreeOpened = null;
        RightButtonDownInvoker = null;
        RefreshBuildingPanelAfterPerkUnlockedEvent = null;
        EventTechTreeInitializing = null;
        EventTechTreeInitialized = null;
        Nodes?.Clear();
        PreviousPerk = null;
        OnboardingSequenceManager = null;
        ContentLockManager = null;
        base.Uninstall();
    }

    protected override void OnDestroy()
    {
        Uninstall();
        base.OnDestroy();
    }

    private void OnGameReadyToPlay()
    {
        // Detaches the handler so it runs only once, whichever path called it.
        GameManager.RemoveOnGameReadyToPlayListenerIfWasInvoked(OnGameReadyToPlay);
        EventTechTreeInitializing?.Invoke();
        // Stays true while the Tutorial lock is active; UnlockPerk clears it once the default
        // asset is unlocked.
        FocusOnDefaultNode = ContentLockManager.IsLockTypeActive(PCContentLockManagerState.EContentLockType.Tutorial);
        if (DefaultNodeToggle)
            CenterPositionOnTargetToggleWithOffset(DefaultNodeToggle, true);
        EventTechTreeInitialized?.Invoke();
    }

    public void RegisterNode(PCUITechTreeNode node)
    {
        Nodes.Add(node);
        ToggleGroup.RegisterToggle(node.Toggle);
        MarkedForRefresh = true;
    }

    /// <summary>
    /// The perk argument is ignored, so every node is refreshed either way.
    /// </summary>
    private void Refresh(PCTechTreePerk node = null)
    {
        RefreshNodes();
    }

    private void RefreshNodes()
    {
        Nodes.ForEach(node => node.Refresh());
    }

    public void UnlockPerk(PCTechTreePerk perk)
    {
        // A failed TryUnlock changes nothing and raises no events.
        if (perk.TryUnlock())
        {
            if (perk.Asset == DefaultNodeAsset)
                FocusOnDefaultNode = false;
            
            // setIgnoreTimeScale(true) keeps the 0.1-second delay running in real time, so the
            // refresh still happens when the time scale is zero.
            LeanTween.delayedCall(0.1f, () => Refresh(perk)).setIgnoreTimeScale(true);
            RefreshBuildingPanelAfterPerkUnlockedEvent.Invoke();
            // Quest perks raise their own event instead of the regular one, never both.
            if (perk.IsQuestPerk)
                EventTechTreeQuestPerkUnlockedByPlayer.Invoke();
            else
                EventTechTreePerkUnlockedByPlayer.Invoke();
        }
    }

    public void LateUpdate()
    {
        if (MarkedForRefresh)
        {
            // The flag is cleared before refreshing, so a registration made later queues another
            // pass.
            MarkedForRefresh = false;
            RefreshNodes();
        }
    }

    public void HandleOnboardingSequenceShown()
    {
        // While an onboarding sequence is showing, Escape and right-click cannot close the window;
        // HandleOnboardingSequenceFinished restores both.
        HideOnEscape = false;
        RightButtonDownInvoker.enabled = false;
    }

    public void HandleOnboardingSequenceFinished()
    {
        RightButtonDownInvoker.enabled = true;
        HideOnEscape = true;
    }
    
    public override void Show()
    {
        // Show is ignored while the window transition animation is running.
        if (TransitionAnimationWindow && PCWindowTransitionEffect.Instance.IsDuringAnimation)
        {
            return;
        }
        FocusNode = null;
        ToggleView?.Invoke(true);

        ScrollableContent.anchoredPosition = ScrollableContentStartPosition;

        // Telemetry and the "Pause" audio snapshot fire only on the move from hidden to shown, not
        // on repeated Show calls.
        if (!IsShown)
        {
            CallPanelToggleEventInTelemetry("Tech Tree Panel", true, null, null);
            CoreEventAudioSnapshotChanged.Invoke("Pause");
        }
        
        base.Show();
        Refresh(null);

        StartCoroutine(DelayedBranchesCameraControllerEnable());
       
        // Since && binds tighter than ||, the sequence triggers either when the last active quest
        // is Quest_StoryProduction or when that quest is among the succeeded quests.
        if(!QuestManager.GetState().ActiveQuestInstances.IsNullOrEmpty() && QuestManager.GetState().ActiveQuestInstances.Last() && QuestManager.GetState().ActiveQuestInstances.Last().Quest.Asset.Data.ID.Equals("Quest_StoryProduction") || QuestManager.GetState().SucceededQuestInstances.Find(q => q.Quest.Asset.Data.ID == "Quest_StoryProduction"))
            OnboardingSequenceManager.GetState().TryTriggerSequenceById(PCDataOnboardingSequenceTuple.EStartingIDKey.InfoTechTree);
        
        PCUIController.Instance?.HideDefaultTooltip();
    }
    /// <summary>
    /// Unless the tutorial forces the default node, the first active toggle is adopted as
    /// DefaultNodeToggle when any active toggle differs from it, and the method stops if none
    /// remains; the view is centered only when FocusOnDefaultNode is true.
    /// </summary>
    private void ChooseLastNode()
    {
        if (!FocusOnDefaultNode)
        {
            if (this.ToggleGroup.ActiveToggles().Any(toggle => toggle != DefaultNodeToggle))
            {
                DefaultNodeToggle = this.ToggleGroup.ActiveToggles().First();
            }

            if (!DefaultNodeToggle)
            {
                return;
            }
        }
        
        var storedPerkNode = DefaultNodeToggle.GetComponent<PCUITechTreeNode>().TechTreePerk;
        ChooseTargetNode(storedPerkNode, FocusOnDefaultNode);
    }

    public override void Hide()
    {
        if (TransitionAnimationWindow && PCWindowTransitionEffect.Instance.IsDuringAnimation)
        {
            return;
        }

        // Hiding an already hidden window does nothing, so the side effects below run once per
        // opening.
        if (this.IsShown)
        {
            ResetNodeTogglesState();
            ToggleView?.Invoke(false);
            base.Hide();
            var assets = TechTreeManager.PerkSet.GetAssets();
            foreach (var asset in assets)
            {
                if (asset.Data.ID == "MushroomPickersHut_Node")
                {
                    continue;
                }

                // PerksById is indexed directly, so each asset ID other than the skipped one needs
                // a perk entry.
                var perk = TechTreeManager.GetState().PerksById[asset.Data.ID];
                // Only perks that are not yet seen, are purchasable and can be unlocked get marked
                // as seen.
                if(!perk.GetIsSeenByPlayer && perk.IsPurchasable && perk.CanUnlock())
                    perk.SetIsSeenByPlayer(true);
            }
            CallPanelToggleEventInTelemetry("Tech Tree Panel", false, null, null);
            CoreEventAudioSnapshotChanged.Invoke("Default");
            BranchesCameraController.TrySetActive(false);
            PreviousPerk = null;
        }
    }

    private IEnumerator DelayedBranchesCameraControllerEnable()
    {
        // Waits one frame before the controller is enabled.
        yield return null;
        BranchesCameraController.TrySetActive(true);
    }

    public void ResetNodeTogglesState()
    {
        if (BackgroundToggle)
        {
            // Does nothing when no background toggle is assigned.
            BackgroundToggle.isOn = true;
        }
    }

    /// <summary>
    /// The defaults (0, 1) put a ScrollRect at its top-left corner.
    /// </summary>
    public void ResetScrollRectPosition(float x = 0, float y = 1)
    {
        ContentScrollRect.normalizedPosition = new Vector2(x, y);
    }

    public void SetDefaultZoomOut()
    {
        ContentScrollRect.SetZoomByPercentage(0f);
    }

    public void ShowTechTreeWithPerkFocus(PCTechTreePerk targetPerk)
    {
        FocusNode = targetPerk;
        
        ToggleView?.Invoke(true);
        
        ScrollableContent.anchoredPosition = ScrollableContentStartPosition;

        // Unlike Show, this path skips the animation check, telemetry, the audio snapshot and the
        // onboarding trigger.
        base.Show();
        Refresh(null);
        
        ActivateTreeCategoryForNode(targetPerk);
        
        StartCoroutine(DelayedBranchesCameraControllerEnable());

    }

    public void ShowTechTreeWithPerkFocusFromOtherPerk(PCTechTreePerk targetPerk)
    {
        // Saves the currently inspected perk before the focus replaces it.
        PreviousPerk = TechTreePerkPropertiesViewModel.Perk;

        ShowTechTreeWithPerkFocus(targetPerk);
        TechTreePerkPropertiesViewModel.OnRequiredTechPerkFocus();
    }

    public void OnReturnToPreviousPerkButton()
    {
        // Only one step back is kept: PreviousPerk is cleared after use, so a second press does
        // nothing.
        if (PreviousPerk != null)
        {
            ShowTechTreeWithPerkFocus(PreviousPerk);
            TechTreePerkPropertiesViewModel.OnReturnedToPreviousTechPerk();
            PreviousPerk = null;
        }
    }
    
    public void ChooseFocusNode(bool withPerkFocus = false)
    {
        ChooseTargetNode(FocusNode, withPerkFocus);
    }

    public void ChooseTargetNode(PCTechTreePerk targetPerk, bool withPerkFocus = false)
    {
        var nodeToChoose = GetNodeForTargetTechTreePerk(targetPerk);
        
        // Without a matching toggle, nothing is selected and FocusNode keeps its value.
        if (!nodeToChoose)
        {
            return;
        }

        nodeToChoose.isOn = true;
        TechTreeManagerViewModel.SetInspectedTechTreePerk(targetPerk);
        TechTreeOpened?.Invoke(targetPerk);
        CenterPositionOnTargetToggleWithOffset(nodeToChoose, withPerkFocus);
        // FocusNode is consumed here, so ChooseFocusNode acts on it only once.
        FocusNode = null;
    }

    private void ActivateTreeCategoryForNode(PCTechTreePerk targetPerk)
    {
        // The category ID is compared with the perk's TreeCategory ignoring case.
        var treeCategoryAsset = TechTreeManager.TechTreeCategoriesSet.GetAssets().FirstOrDefault(asset =>
            asset.Data.ID.Equals(targetPerk.Asset.Data.TreeCategory, System.StringComparison.CurrentCultureIgnoreCase));

        // If the category exists but is inactive it is activated and no node is chosen here; if it
        // is already active or not found, the focus node is chosen at once with centering.
        if (treeCategoryAsset && !TechTreeWindowViewModel.TechTreeWindowModel.IsCategoryActive(treeCategoryAsset))
        {
            TechTreeWindowViewModel.TechTreeWindowModel.ActivateCategoryForAsset(treeCategoryAsset, false);
        }
        else
        {
            ChooseFocusNode(true);
        }
    }

    private void CenterPositionOnTargetToggleWithOffset(Toggle targetNode, bool withPerkFocus)
    {
        // Offsets are fractions of the content size: width 2000 with X 0.2 gives 400, and height
        // 1000 with Y 0.1 gives 100.
        var scrollableWidth = ScrollableContent.rect; 
        
        float offsetX = scrollableWidth.width * PercentageOffsetForPerkFocusX;
        float offsetY = scrollableWidth.height * PercentageOffsetForPerkFocusY;

        // The view is moved only when a tree transform is assigned and withPerkFocus is true.
        if (TechTreeRectTransform != null & withPerkFocus)
        {
            PCUIUtils.CenterTreeViewOnTargetNode(targetNode, TechTreeRectTransform, offsetX, offsetY, false);
        }
    }
    
    private Toggle GetNodeForTargetTechTreePerk(PCTechTreePerk targetPerk)
    {
        // The first child toggle whose node holds this exact perk instance wins; the result is
        // null when none matches.
        return ToggleGroup.GetComponentsInChildren<Toggle>().FirstOrDefault(
            node =>
                node.GetComponent<PCUITechTreeNode>()?.TechTreePerk == targetPerk);
    }

    protected override void OnCancelButton()
    {
        if (!IsShown)
        {
            return;
        }

        // With a category open, Cancel first animates back to the main screen instead of hiding,
        // unless that animation is already running.
        if (TechTreeWindowViewModel.IsAnyCategoryActive && WindowTransitionAnimator && !WindowTransitionAnimator.BackToMainScreenAnimationRunning)
        {
            WindowTransitionAnimator.BackToMainScreenAnimation();
        }
        else
        {
            Hide();
        }
        
    }
}
}
