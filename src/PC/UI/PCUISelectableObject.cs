/*
 * Represents one toggle entry in a PCUISelectableGroup and routes every selection change through
 * that group, so the group can switch which entry is current. The group registers itself as
 * parent, then calls PreInitialize with the tree and then Initialize, which also initializes any
 * child group with this object as its parent. Clicks, Select, Deselect and ToggleBuildingPanelDown
 * all go through ReceiveInput, which lets the group swap the current entry and then raises
 * OnSelectableValueChangedAction. SetSelected moves the tree's focus to the child group on
 * selection, or back to the parent group on deselection.
 */
using System;
using UnityEngine;
using VM;
using VM.UI;
using VM.MVVM;
using UnityEngine.EventSystems;
using Sirenix.OdinInspector;
using TMPro;
using UnityEngine.UI;
using DG.Tweening;
using PC.PCInput;
using PC.TechTree;

namespace PC.UI
{
    /// <summary>
    /// Class defining basic features of building objects in building, blueprint, etc. panels.
    /// </summary>
    public class PCUISelectableObject : PCUIBasicToggle, ISelectHandler
    {
        /// <summary>
        /// Set by the owning group through RegisterParent before initialization.
        /// </summary>
        [HideInInspector]
        public PCUISelectableGroup ParentGroup;

        /// <summary>
        /// Optional nested group that takes the tree's focus when this entry is selected.
        /// </summary>
        public PCUISelectableGroup ChildGroup;
        
        public VMFixedTooltip Tooltip;
        public MVVMBindFixedTooltip BindableTooltip;
        [HideInInspector] public Action<PCUISelectableObject> CancelButtonDown;
        /// <summary>
        /// Raised with this object and its new state after an actual change. The group also raises
        /// it with false on the entry it replaces.
        /// </summary>
        [HideInInspector] public Action<PCUISelectableObject, bool> OnSelectableValueChangedAction;
        [HideInInspector] public Action<PCUISelectableObject> OnPointerEnterAction;
        [HideInInspector] public Action<PCUISelectableObject> OnPointerExitAction;
        
        [SerializeField]
        private VMMultiGraphicToggle MultiGraphicToggle;
        
        /// <summary>
        /// Tracks selection separately from the toggle's isOn, and ReceiveInput compares against
        /// it.
        /// </summary>
        private bool SelectedInternal = false;
        public bool Selected => SelectedInternal;
        
        /// <summary>
        /// Must be set through PreInitialize before Initialize, because a child group is
        /// initialized with it.
        /// </summary>
        private PCUISelectableTree SelectableTree;

        public IInputManager InputManager { get; set; }


        /// <summary>
        /// Pre-initialization before initializing binding of variables.
        /// </summary>
        /// <param name="tree"> <see cref="PCUISelectableTree"/> main class. </param>
        public void PreInitialize(PCUISelectableTree tree)
        {
            SelectableTree = tree;
        }

        /// <summary>
        /// Object's initialization and setup. 
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();
                
            if (ChildGroup)
                ChildGroup.Initialize(SelectableTree, this);

            ///Add toggle binding
            OnValueChangedAction -= ReceiveInput;
            // Removing the handler first keeps a repeated Initialize from subscribing it twice.
            OnValueChangedAction += ReceiveInput;

            // Requires the toggle to be a VMMultiGraphicToggle, because the cast throws otherwise.
            MultiGraphicToggle = (VMMultiGraphicToggle)Toggle;
        }

        public void ToggleBuildingPanelDown()
        {
	        // Inverts the current state, so each call flips selection. For example, if the entry
	        // is selected, the call deselects it.
	        bool hasBeenSelected = !SelectedInternal;
            ReceiveInput(this, hasBeenSelected);

            if (!hasBeenSelected)
            {
	            // After a deselection, the event system's selected object is cleared so no UI
	            // element stays highlighted.
	            EventSystem.current.SetSelectedGameObject(null);
            }
        }

        public void RegisterParent(PCUISelectableGroup group)
        {
            ParentGroup = group;
        }

        /// <summary>
        /// Sets this object as selected and/or active.
        /// </summary>
        /// <param name="selected"> Defines whether element is selected. </param>
        /// <param name="withoutNavigation"> Defines if satellite group should be loaded with panel. </param>
        public void SetSelected(bool selected, bool withoutNavigation = false)
        {
            // Updates the toggle visually without raising its value-changed event.
            Toggle.SetIsOnWithoutNotify(selected);
            
            SelectedInternal = selected;
            ParentGroup.SetGroupFocus(selected);

            if (selected && ParentGroup)
                ParentGroup.SetCurrentSelectable(this);
            
            // With withoutNavigation, the tree's focus and the child group are left unchanged.
            // DeselectSelectables uses this to clear an entry quietly.
            if (withoutNavigation) return;
            
            // Deselecting returns focus to the group this entry belongs to.
            if (!selected)
                SelectableTree.FocusGroup(ParentGroup);

            if (ChildGroup)
            {
                if(selected)
                    SelectableTree.FocusGroup(ChildGroup);

                // The child group's previous selection is cleared whether this entry was selected
                // or deselected.
                SetChildActive();
            }
        }

        public void FocusChildGroupOfSelectableTree()
        {
            SelectableTree.FocusGroup(ChildGroup);
        }

        private void SetChildActive()
        {
            if (ChildGroup)
                ChildGroup.DeselectSelectables();
        }

        /// <summary>
        /// Handle selection of selectable element.
        /// </summary>
        /// <param name="eventData"></param>
        public void OnSelect(BaseEventData eventData)
        {
            // An entry that is still selected while its group has lost focus is deselected once
            // navigation reaches it again.
            if(SelectedInternal && !ParentGroup.Selected)
                ReceiveInput(this, false);
            
            // Joystick navigation produces no pointer events, so selection stands in for hover and
            // shows the tooltip.
            if (InputManager != null && InputManager.IsJoystick)
            {
                OnPointerEnterAction?.Invoke(this);
                Tooltip.ShowTooltip(null);
            }
        }
        
        /// <summary>
        /// Both calls go through ReceiveInput, so they do nothing when the state already matches.
        /// </summary>
        public void Select() => ReceiveInput(this, true);
        public void Deselect() => ReceiveInput(this, false);
        public override void OnPointerEnter(PointerEventData eventData)
        {
            base.OnPointerEnter(eventData);
            OnPointerEnterAction?.Invoke(this);
            ThisViewIsHovered = true;
        }
        public override void OnPointerExit(PointerEventData eventData)
        {
            base.OnPointerExit(eventData);
            OnPointerExitAction?.Invoke(this);
            ThisViewIsHovered = false;
        }

        public void Unlock()
        {
	        // Shows the entry, which can change how wide the parent group's content is.
	        gameObject.TrySetActive(true);
			// After 0.3 seconds of unscaled time, the parent group's mask and scroll buttons are
			// recalculated. Because time scale is ignored, this also runs while the game is
			// paused.
			LeanTween.delayedCall(0.3f, SetupParentGroupMask).setIgnoreTimeScale(true);
		}
        
        public void Unlock(IPerkLock perkLock)
        {
	        // The lock argument is not used, and the call behaves like the parameterless Unlock.
	        Unlock();
        }

        private void SetupParentGroupMask()
        {
            ParentGroup.SetupMask();
        }

        /// <summary>
        /// Event controlling state of this object, when selected or deselected.
        /// </summary>
        /// <param name="toggle"> Toggled object. </param>
        /// <param name="selected"> Whether toggle the object, or if false, deselect. </param>
        private void ReceiveInput(PCUIBasicToggle toggle, bool selected)
        {
            var selectableToggle = (PCUISelectableObject)toggle;
            
            // Only real state changes pass, so repeated Select or Deselect calls raise no events.
            if (selectableToggle.Selected != selected)
            {
                // The group deselects its previous current entry first, then applies the new state
                // to this one.
                ParentGroup.SelectToggle(selectableToggle, selected);
                OnSelectableValueChangedAction?.Invoke(this, selected);
            }
        }
    }
}
