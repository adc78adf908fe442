/*
 * Shows one perk of the tech tree as a UI node and keeps its look and its connecting branches in
 * step with the perk's unlock progress. The perk is looked up lazily by the asset's ID in the tech
 * tree manager's state. The managers and assets must be present, either serialized and injected or
 * passed to Setup, before Initialize runs. Refresh then picks one of three visual states. Each
 * state change swaps the state containers, recolours the toggle graphics and recomputes the
 * branches around the node. Hover and toggle handlers raise tier-highlight events keyed by the
 * unlock-resource perk, and only nodes whose own perk matches react to them.
 */
using System;
using System.Linq;
using Sirenix.OdinInspector;
using PC;
using PC.TechTree;
using PC.UI;
using UnityEngine;
using PC.Onboarding;
using PC.PCInput;
using UnityEngine.UI;
using VM;
using VM.UI;
using Zenject;
using PC.ViewModels;
using UnityEngine.Events;
using System.Collections.Generic;

namespace PC.UI
{
    public class PCUITechTreeNode : PCUITreeNode
    {
        /// <summary>
        /// Refresh picks the state from the perk. An unlocked perk gives Unlocked. A locked perk
        /// gives AvailableToUnlock when its parent-perk condition holds, and Locked when it does
        /// not.
        /// </summary>
        public enum EVisualState
        {
            Locked,
            AvailableToUnlock,
            Unlocked
        }
        
        [Inject] 
        private PCTechTreeManager TechTreeManager;
        
        [SerializeField]
        private PCTechTreePerkAsset TechTreePerkAsset;
        [SerializeField]
        private GameObject Unlocked;
        [SerializeField]
        private GameObject AvailableToUnlock;
        [SerializeField]
        private GameObject Locked;
        [SerializeField]
        private PCUITechTreeManager UITechTreeManager;
        public Toggle Toggle;
        public PCTechTreePerkViewModel TechTreePerkViewModel;
        
        private PCTechTreePerk TechTreePerkInternal;
        /// <summary>
        /// Resolved on first access and cached. It stays null when no unlock resource asset is
        /// assigned, because the Unity object check fails, so event payloads built from it then
        /// carry a null perk.
        /// </summary>
        public PCTechTreePerk UnlockResourcePerk
        {
            get
            {
                if (UnlockResourcePerkInternal == null && UnlockResourceAsset)
                {
                    UnlockResourcePerkInternal =
                        TechTreeManager.GetState().PerksById[UnlockResourceAsset.Data.ID];
                }

                return UnlockResourcePerkInternal;
            }
        }

        private PCTechTreePerk UnlockResourcePerkInternal;
        
        [SerializeField]
        private PCTechTreePerkAsset UnlockResourceAsset;
        
        /// <summary>
        /// Cached after the first lookup, so TechTreeManager and TechTreePerkAsset must be set
        /// before the first read. Setup clears the cache so that a newly assigned asset is looked
        /// up again.
        /// </summary>
        public PCTechTreePerk TechTreePerk
        {
            get
            {
                if (TechTreePerkInternal == null)
                {
                    TechTreePerkInternal =
                        TechTreeManager.GetState().PerksById[TechTreePerkAsset.Data.ID];
                }

                return TechTreePerkInternal;
            }
        }

        public PCTechTreePerkAsset PerkAsset => TechTreePerkAsset;
        
        private IInputManager InputManager;
        
        [SerializeField]
        private List<Image> ImagesToModifyToggleState = new List<Image>();
        [SerializeField]
        private PCCoreEventTechTreePerkParameter EventPerkClicked;
        [SerializeField]
        private PCUIEventTechTreeTargetPerkWithBool EventHighlightTierNodeWithActiveState;
        [SerializeField]
        private PCUIEventTechTreeTargetPerkWithBool EventHighlightTierNodeWithActiveStateLock;
        [SerializeField]
        private UnityEvent UnlockedStateChanged;
        [SerializeField]
        private UnityEvent<bool> EventTierNodeHighlightOnHover;
        [SerializeField]
        private UnityEvent<bool> EventTierNodeHighlightOnToggleStateChanged;
        /// <summary>
        /// Starts as Locked, the enum's first member. Because SetState ignores a request for the
        /// current state, the Locked call in Initialize changes nothing on a node still holding
        /// Locked.
        /// </summary>
        public EVisualState State;

        /// <summary>
        /// The unlock resource asset is handed to the view model before Set receives the perk. The
        /// input manager is cached last, so the pointer handlers do nothing until Initialize has
        /// run.
        /// </summary>
        public override void Initialize()
        {
            SetState(EVisualState.Locked);
            UITechTreeManager.RegisterNode(this);
            
            TechTreePerkViewModel.UnlockResourceAsset = UnlockResourceAsset;
            TechTreePerkViewModel.Set(TechTreePerk);
            InputManager = TechTreeManager.InputManager;
            
        }

        /// <summary>
        /// After the base cleanup, this drops the references to the assets, the cached perks and
        /// the event targets held by this node.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();
            TechTreePerkAsset = null;
            TechTreePerkInternal = null;
            UnlockResourceAsset = null;
            UnlockResourcePerkInternal = null;
            EventPerkClicked = null;
            EventHighlightTierNodeWithActiveState = null;
            EventHighlightTierNodeWithActiveStateLock = null;
            UnlockedStateChanged = null;
            EventTierNodeHighlightOnHover = null;
            EventTierNodeHighlightOnToggleStateChanged = null;
        }

        /// <summary>
        /// The view model is refreshed before the state is worked out. For example, a locked perk
        /// whose parent condition holds becomes AvailableToUnlock, and the same perk with the
        /// condition unmet stays Locked.
        /// </summary>
        public void Refresh()
        {
            TechTreePerkViewModel.Refresh();
            if (TechTreePerk.IsLocked())
            {
                SetState(TechTreePerk.ParentPerksConditionFulfilled()
                    ? EVisualState.AvailableToUnlock
                    : EVisualState.Locked);
            }
            else
            {
                SetState(EVisualState.Unlocked);
            }
        }

        /// <summary>
        /// The early return means UnlockedStateChanged fires only on a real transition into
        /// Unlocked, and branches are recomputed only when something changed.
        /// </summary>
        private void SetState(EVisualState state)
        {
            if(state == State)
                return;

            State = state;

            if (State == EVisualState.Unlocked)
            {
                UnlockedStateChanged?.Invoke();
            }
            
            UpdateState();

            // Each sibling branch under the parent is re-evaluated with the parent's state, or
            // with this node's state when the parent is not a tech tree node. The incoming branch
            // is then set again from this node's state. For example, with an Unlocked parent and
            // this node AvailableToUnlock, the loop marks the incoming branch Active and the final
            // call turns it into Available.
            if (ParentBranch is PCUITechTreeBranch)
            {
                var parentNode = ParentBranch.ParentNode as PCUITechTreeNode ?? this;
                foreach (var sibling in ParentBranch.ParentNode.Branches)
                {
                    parentNode.SetBranchState(sibling as PCUITechTreeBranch);
                }

                SetBranchState(ParentBranch as PCUITechTreeBranch);
            }
        }

        /// <summary>
        /// All three containers are hidden before one is shown, so only one is ever active. The
        /// multi-graphic toggle is refreshed after the recolouring, which makes the new colours
        /// take effect. Outgoing branches are recomputed last.
        /// </summary>
        private void UpdateState()
        {
            HideVisuals();
            SetNodeVisualsBasedOnState(State);

            if (Toggle is VMMultiGraphicToggle multiGraphicToggle && multiGraphicToggle)
            {
                multiGraphicToggle.Refresh(true);
            }
            
            foreach (PCUITechTreeBranch node in Branches)
            {
                SetBranchState(node);
            }
        }

        /// <summary>
        /// The branch look comes from this node's state. An Unlocked node gives Active when the
        /// child tech node is not Locked. When the child is an intersection, it gives Active if any
        /// of that intersection's branches leads to a non-locked tech node. Otherwise it gives
        /// Unavailable. An AvailableToUnlock node gives Available only when the branch's parent
        /// node is Unlocked. A Locked node always gives Unavailable.
        /// </summary>
        public void SetBranchState(PCUITechTreeBranch branch)
        {
            switch (State)
            {
                case EVisualState.Unlocked:
                    var node = branch.ChildNode;
                    if (node is PCUITechTreeNode childNode)
                    {
                        branch.Refresh(childNode.State != EVisualState.Locked
                            ? PCUITreeBranch.EVisualState.Active
                            : PCUITreeBranch.EVisualState.Unavailable);
                        break;
                    }

                    if (node is PCUITechTreeIntersection intersectionNode &&
                        intersectionNode.Branches.Any(b =>
                            b.ChildNode is PCUITechTreeNode branchNode &&
                            branchNode.State != EVisualState.Locked))
                    {
                        branch.Refresh(PCUITreeBranch.EVisualState.Active);
                        break;
                    }
                        
                    branch.Refresh(PCUITreeBranch.EVisualState.Unavailable);
                    break;
                
                case EVisualState.AvailableToUnlock:
                    branch.Refresh(branch.ParentNode.State == EVisualState.Unlocked
                        ? PCUITreeBranch.EVisualState.Available
                        : PCUITreeBranch.EVisualState.Unavailable);
                    break;
                
                case EVisualState.Locked:
                    branch.Refresh(PCUITreeBranch.EVisualState.Unavailable);
                    break;
                
                default:
                    throw new ArgumentOutOfRangeException(nameof(State), State, null);
            }
        }

        /// <summary>
        /// perkAsset must not be null, since its ID is read for the object name before any check.
        /// </summary>
        public void Setup(PCUITechTreeManager uiTechTreeManager, PCTechTreeManager techTreeManager, PCTechTreePerkAsset perkAsset, PCTechTreePerkAsset unlockResourceAsset = null)
        {
            TechTreeManager = techTreeManager;
            UITechTreeManager = uiTechTreeManager;
            TechTreePerkAsset = perkAsset;
            TechTreePerkInternal = null;
            name = perkAsset.Data.ID;
            UnlockResourceAsset = unlockResourceAsset;

            // The perk with this exact name is tagged as an onboarding target. The target shows an
            // arrow on its left side.
            if (TechTreePerkAsset != null && TechTreePerkAsset.Data.Name == "Rubbish")
            {
                gameObject.AddComponent<PCOnboardingElement>();

                if (gameObject.GetComponent<PCOnboardingElement>())
                {
                    var onboardingComponent = gameObject.GetComponent<PCOnboardingElement>();
                    onboardingComponent.ElementID = "Seq_TechTree_MainTechs_UI";
                    onboardingComponent.ArrowEnabled = true;
                    onboardingComponent.ArrowPosition = EOnboardingArrowPosition.LEFT;
                }
            }
            // The base setup runs only after the dependencies and the onboarding component are in
            // place.
            base.Setup();
        }

        private void HideVisuals()
        {
            SetNodeVisualsBasedOnState(Unlocked, false);
            SetNodeVisualsBasedOnState(AvailableToUnlock, false);
            SetNodeVisualsBasedOnState(Locked, false);
        }

        /// <summary>
        /// Enter and exit drive the toggle only with joystick input. With other input the toggle is
        /// left to its own selection handling.
        /// </summary>
        public void OnPointerEnter()
        {
            if(InputManager != null && InputManager.IsJoystick)
                Toggle.isOn = true;
        }
        
        public void OnPointerExit()
        {
            if(InputManager != null && InputManager.IsJoystick)
                Toggle.isOn = false;
        }

        /// <summary>
        /// Unassigned state containers are skipped, which lets a node prefab omit any of the three
        /// containers.
        /// </summary>
        private void SetNodeVisualsBasedOnState(GameObject stateContainer, bool state)
        {
            if (!stateContainer)
            {
                return;
            }

            stateContainer.SetActive(state);
        }

        /// <summary>
        /// The toggle colours and the view model refresh follow the container swap, so both use the
        /// newly shown state.
        /// </summary>
        private void SetNodeVisualsBasedOnState(EVisualState state)
        {
            switch (state)
            {
                case EVisualState.Unlocked:
                    SetNodeVisualsBasedOnState(Unlocked, true);
                    TechTreePerkViewModel.SetUnlockedStateVisuals();
                    break;
                case EVisualState.AvailableToUnlock:
                    SetNodeVisualsBasedOnState(AvailableToUnlock, true);
                    TechTreePerkViewModel.SetAvailableToUnlockStateVisuals();
                    break;
                case EVisualState.Locked:
                    SetNodeVisualsBasedOnState(Locked, true);
                    TechTreePerkViewModel.SetLockedStateVisuals();
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(State), State, null);
            }

            ChangeToggleStateVisualsBasedOnNodeState(state);
            TechTreePerkViewModel.Refresh();
        }

        public void SetIsFirstElementOnList()
        {
            TechTreePerkViewModel.SetIsFirstElementOnList();
        }

        public void SetIsLastElementOnList()
        {
            TechTreePerkViewModel.SetIsLastElementOnList();
        }

        public void SetIsLastVisibleArrow()
        {
            TechTreePerkViewModel.SetIsLastVisibleArrow();
        }

        public void InvokeEventPerkClicked()
        {
            EventPerkClicked?.Invoke(TechTreePerk);
        }

        /// <summary>
        /// This raises the lock event. Receivers compare the payload perk against their own perk,
        /// so the node for the unlock resource reacts.
        /// </summary>
        public void SetTierNodeScaleBasedOnIsOnState(bool active)
        {
            EventHighlightTierNodeWithActiveStateLock?.Invoke((UnlockResourcePerk, active));
        }

        /// <summary>
        /// This does nothing while the toggle is on, so a selected node keeps the tier highlight
        /// set through the lock event when the pointer leaves.
        /// </summary>
        public void ResetTierNodeScaleIfThisNodeIsOff()
        {
            if (Toggle == null)
            {
                return;
            }

            if(Toggle.isOn)
                return;
            
            EventHighlightTierNodeWithActiveState?.Invoke((UnlockResourcePerk, false));
        }
        
        /// <summary>
        /// Like the reset above, hover highlighting applies only while the toggle is off.
        /// </summary>
        public void SetTierNodeScaleIfThisNodeIsOff()
        {
            if (Toggle == null)
            {
                return;
            }

            if(Toggle.isOn)
                return;
            
            EventHighlightTierNodeWithActiveState?.Invoke((UnlockResourcePerk, true));
        }
        
        /// <summary>
        /// Every node receives the broadcast, and only the one whose perk matches the tier perk
        /// forwards the flag.
        /// </summary>
        public void HandleEventHighlightTierNode((PCTechTreePerk,bool) tierPerkWithState) 
        {
            if (tierPerkWithState.Item1 == TechTreePerk)
            {
                EventTierNodeHighlightOnHover?.Invoke(tierPerkWithState.Item2);
            }
        }
        
        public void HandleEventHighlightTierNodeStateLock((PCTechTreePerk,bool) tierPerkWithState) 
        {
            if (tierPerkWithState.Item1 == TechTreePerk)
            {
                EventTierNodeHighlightOnToggleStateChanged?.Invoke(tierPerkWithState.Item2);
            }
        }
        
        /// <summary>
        /// Only graphics listed in ImagesToModifyToggleState are recoloured. Nothing changes when
        /// the list is null or empty, or when the toggle is not multi-graphic.
        /// </summary>
        private void ChangeToggleStateVisualsBasedOnNodeState(EVisualState state)
        {
            if (ImagesToModifyToggleState.IsNullOrEmpty())
            {
                return;
            }
            
            if (Toggle is VMMultiGraphicToggle multiGraphicToggle)
            {
                foreach (var targetGraphic in multiGraphicToggle.AdditionalTargetGraphics)
                {
                    if (ImagesToModifyToggleState.Contains(targetGraphic.Image))
                    {
                        Color normalColor = default;
                        Color highlightColor = default;

                        switch (state)
                        {
                            case EVisualState.Locked:
                                normalColor = TechTreePerkViewModel.LockedStateColor;
                                highlightColor = TechTreePerkViewModel.LockedStateColorHighlight;
                                break;
                            case EVisualState.AvailableToUnlock:
                                normalColor = TechTreePerkViewModel.AvailableToUnlockStateColor;
                                highlightColor = TechTreePerkViewModel.AvailableToUnlockStateColorHighlight;
                                break;
                            case EVisualState.Unlocked:
                                normalColor = TechTreePerkViewModel.UnlockedStateColor;
                                highlightColor = TechTreePerkViewModel.UnlockedStateColorHighlight;
                                break;
                        }

                        // The highlighted, selected, pressed and on colours all share the
                        // highlight colour, so a node in any of those states looks the same.
                        targetGraphic.Colors.normalColor = normalColor;
                        targetGraphic.Colors.highlightedColor = highlightColor;
                        targetGraphic.Colors.selectedColor = highlightColor;
                        targetGraphic.Colors.pressedColor = highlightColor;
                        targetGraphic.IsOnColor = highlightColor;
                    }
                }
            }
        }
    }
}
