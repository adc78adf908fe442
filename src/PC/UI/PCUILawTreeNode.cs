/*
 * Drives one law node in the law tree by looking up its law through the asset's ID and deriving
 * one of five visual states from whether that law is established, suspended, reachable from its
 * parents or excluded. It then shows the matching visual object and sets the look of each outgoing
 * branch. Setup binds the node to its tree manager, law manager and asset, and Initialize
 * registers it with the tree manager, which later calls Refresh on every registered node. Refresh
 * records the previous state so that entering Established plays the stain animation and raises
 * EventLawEstablished once.
 */
using Junkhive.Audio;
using PC.Citizens;
using PC.Laws;
using PC.ViewModels;
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using VM;
using Zenject;
using VM.UI;
using DG.Tweening;
using PC.PCInput;
using I2.Loc;

namespace PC.UI
{
    /// <summary>
    /// Represents a law node in the PC Law Tree UI.
    /// </summary>
    public class PCUILawTreeNode : PCUITreeNode
    {
        /// <summary>
        /// Injected by Zenject or assigned in Setup; Law, Initialize and the input lookup all read
        /// it.
        /// </summary>
        [Inject]
        [SerializeField]
        private PCLawManager LawManager;

        [SerializeField]
        public PCLawAsset LawAsset;

        /// <summary>
        /// After UpdateState, exactly one of these five objects is active, and it is the one
        /// matching State.
        /// </summary>
        [SerializeField,] private GameObject Owned;

        [SerializeField] private GameObject OwnedInactive;

        [SerializeField] private GameObject Available;

        [SerializeField] private GameObject Unavailable;

        [SerializeField] private GameObject Locked;

        [SerializeField] private PCUILawTreeManager LawTreeManager;

        [SerializeField] private Animator StainAnimator;

        public Toggle Toggle;
    
        public PCLawViewModel LawViewModel;

        private PCLaw LawInternal;
        private IInputManager InputManager;
    
        public UnityEvent EventLawActivatedOnTree;
        public UnityEvent EventLawDeactivatedOnTree;

        // Events
        public UnityEvent EventLawEstablished;
        public UnityEvent EventLawNodeDisabled;
        
        public void InvokeLawNodeActivated(bool active)
        {
            if (active)
            {
                EventLawActivatedOnTree?.Invoke();
            }
            else
            {
                EventLawDeactivatedOnTree?.Invoke();
            }
        }
        
        public PCLaw Law
        {
            get
            {
                // Resolves the law lazily from the law manager's state by the asset's ID and
                // caches it. While the manager or its state is missing, or the ID is not found, it
                // returns null and tries again on the next read.
                if (LawInternal == null && LawManager && LawManager.GetState())
                {
                    LawManager.GetState().LawsById.TryGetValue(LawAsset.Data.ID, out LawInternal);
                }

                return LawInternal;
            }
        }

        /// <summary>
        /// Holds the current visual state. PreviousState keeps the value from the start of the
        /// latest Refresh so that transitions can be detected.
        /// </summary>
        public PCUILawTreeNode.EVisualState State;
        private PCUILawTreeNode.EVisualState PreviousState;

        /// <summary>
        /// Initializes the PCUILawTreeNode.
        /// </summary>
        public override void Initialize()
        {
            // Registering adds this node to the manager's list and toggle group and marks the
            // manager to refresh all nodes in its next LateUpdate.
            LawTreeManager.RegisterNode(this);

            InputManager = LawManager.InputManager;

            LawViewModel.Set(Law);

            if (Law != null)
            {
                // Gives a first rough state: established laws show as Established and all others
                // as Unavaiable until Refresh works out Available, Locked or Owned_Inactive.
                SetState(Law.Established ? PCUILawTreeNode.EVisualState.Established : PCUILawTreeNode.EVisualState.Unavaiable);
            }
        }

        /// <summary>
        /// Sets up the PCUILawTreeNode with the specified PCUILawTreeManager, PCLawManager, and PCLawAsset.
        /// </summary>
        /// <param name="lawTreeManager">The PCUILawTreeManager to use.</param>
        /// <param name="lawManager">The PCLawManager to use.</param>
        /// <param name="lawAsset">The PCLawAsset to use.</param>
        public void Setup(PCUILawTreeManager lawTreeManager, PCLawManager lawManager, PCLawAsset lawAsset)
        {
            LawManager = lawManager;
            LawTreeManager = lawTreeManager;
            LawAsset = lawAsset;
            // Clearing the cached law makes the next read of Law look it up again for the new
            // asset.
            LawInternal = null;
            name = lawAsset.Data.ID;
            base.Setup();
        }

        /// <summary>
        /// Refreshes the PCUILawTreeNode.
        /// </summary>
        public void Refresh()
        {
            // Captured before SetState so that the established check below compares the new state
            // with the one shown before this refresh.
            PreviousState = State;
            
            LawViewModel.Refresh();

            // Reading Established once inside a try writes any exception, such as the null
            // reference from a missing Law, to the console and then rethrows it, so the caller
            // still sees the failure.
            try
            {
                _ = Law.Established;
            }
            catch (System.Exception ex)
            {
                System.Console.WriteLine(ex);
                throw;
            }

            if (Law.Established)
            {
                // An established law shows Owned_Inactive while suspended and Established
                // otherwise.
                SetState(Law.IsSuspended ? PCUILawTreeNode.EVisualState.Owned_Inactive : PCUILawTreeNode.EVisualState.Established);
                // Only a change into Established plays the stain and raises EventLawEstablished.
                // For example, Available then Established fires once, a later refresh that stays
                // Established does not, and a suspended law being retrieved (Owned_Inactive to
                // Established) fires again.
                if (State == PCUILawTreeNode.EVisualState.Established && PreviousState != PCUILawTreeNode.EVisualState.Established)
                {
                    if (StainAnimator != null)
                    {
                        this.StainAnimator.gameObject.SetActive(true);
                    }
                    this.EventLawEstablished?.Invoke();
                }
            }
            else
            {
                this.StainAnimator.gameObject.SetActive(false);
                // A law with no parent laws is Available when it is not established, unless an
                // excluding law is in force or suspended.
                if (LawViewModel.ParentLaws.IsNullOrEmpty())
                {
                    // A root law with no parents is Locked if any excluding law is in force or
                    // suspended, and Available otherwise.
                    SetState(Law.ExcludingLaws.Any(law => law.IsLawInForce || law.IsSuspended) ? PCUILawTreeNode.EVisualState.Locked : PCUILawTreeNode.EVisualState.Available);
                }
                else if (LawViewModel.Law.ParentLawEstablishedConditionPassed)
                {
                    // Applies the same exclusion test as for a root law, but only once the
                    // parent-established condition has passed.
                    if (Law.ExcludingLaws.Any(law => law.IsLawInForce || law.IsSuspended))
                    {
                        SetState(PCUILawTreeNode.EVisualState.Locked);
                    }
                    else
                    {
                        SetState(PCUILawTreeNode.EVisualState.Available);
                    }
                }
                else
                {
                    // When the parents' established condition has not passed, the law stays
                    // Unavaiable regardless of exclusions.
                    SetState(PCUILawTreeNode.EVisualState.Unavaiable);
                }
            }
        }

        private void SetState(EVisualState state)
        {
            State = state;
            UpdateState();
        }

        private void UpdateState()
        {
            // All five visuals are switched off first so that only the one for State remains on.
            HideVisuals();

            bool isLocked = false;
            switch (State)
            {
                case PCUILawTreeNode.EVisualState.Established:
                    Owned.SetActive(true);
                    break;
                case PCUILawTreeNode.EVisualState.Owned_Inactive:
                    OwnedInactive.SetActive(true);
                    break;
                case PCUILawTreeNode.EVisualState.Available:
                    Available.SetActive(true);
                    break;
                case PCUILawTreeNode.EVisualState.Unavaiable:
                    Unavailable.SetActive(true);
                    break;
                case PCUILawTreeNode.EVisualState.Locked:
                    Locked.SetActive(true);
                    isLocked = true;
                    break;
                default:
                    // Any value outside the five named states throws instead of leaving the node
                    // with no visual.
                    throw new ArgumentOutOfRangeException(nameof(State), State, null);
            }

            VMMultiGraphicToggle vmToggle = Toggle as VMMultiGraphicToggle;
            if (vmToggle)
            {
                vmToggle.Refresh(true);
            }

            foreach (var branch in base.Branches)
            {
                // Every branch must be a PCUILawTreeBranch, because any other type makes this cast
                // throw.
                var b = (PCUILawTreeBranch) branch;
                // Branch looks follow the node state. Established gives Active and Available gives
                // Available, each only when the branch reports its parent node established, and
                // Unavailable otherwise. Owned_Inactive gives Available, while Unavaiable and
                // Locked give Unavailable.
                switch (State)
                {
                    case PCUILawTreeNode.EVisualState.Established:
                        if (b.ParentNodeEstablished)
                        {
                            b.Refresh(PCUITreeBranch.EVisualState.Active);
                        }
                        else
                        {
                            b.Refresh(PCUITreeBranch.EVisualState.Unavailable);
                        }
                        break;
                    case PCUILawTreeNode.EVisualState.Owned_Inactive:
                        b.Refresh(PCUITreeBranch.EVisualState.Available);
                        break;
                    case PCUILawTreeNode.EVisualState.Available:
                        b.Refresh(b.ParentNodeEstablished? PCUITreeBranch.EVisualState.Available : PCUITreeBranch.EVisualState.Unavailable);
                        break;
                    case PCUILawTreeNode.EVisualState.Unavaiable:
                        b.Refresh(PCUITreeBranch.EVisualState.Unavailable);
                        break;
                    case PCUILawTreeNode.EVisualState.Locked:
                        b.Refresh(PCUITreeBranch.EVisualState.Unavailable);
                        isLocked = true;
                        break;
                    default:
                        throw new ArgumentOutOfRangeException(nameof(State), State, null);
                }
            }

            SetLock(isLocked);
        }

        private void SetLock(bool locked)
        {
        }

        /// <summary>
        /// Hides the visual elements of the PCUILawTreeNode.
        /// </summary>
        private void HideVisuals()
        {
            Owned.SetActive(false);
            OwnedInactive.SetActive(false);
            Available.SetActive(false);
            Unavailable.SetActive(false);
            Locked.SetActive(false);
        }

        /// <summary>
        /// Called when the pointer enters the object while a joystick is used.
        /// </summary>
        public void OnPointerEnter()
        {
            // The event is forwarded only under joystick input; before Initialize sets
            // InputManager, nothing is raised.
            if (InputManager != null && InputManager.IsJoystick)
            {
                EventPointerEnter?.Invoke();
            }
        }

        /// <summary>
        /// Called when the pointer exits the object while a joystick is used.
        /// </summary>
        public void OnPointerExit()
        {
            if (InputManager != null && InputManager.IsJoystick)
            {
                EventPointerExit?.Invoke();
            }
        }

        /// <summary>
        /// Called when the object is disabled.
        /// </summary>
        protected override void OnDisable()
        {
            base.OnDisable();
            EventLawNodeDisabled?.Invoke();
        }

        public enum EVisualState
        {
            Established,
            Owned_Inactive,
            Available,
            Unavaiable,
            Locked
        }
    }
}
