using Sirenix.OdinInspector;
using System;
using UnityEngine;
using VM;
using VM.UI;

namespace PC.UI
{
    /// <summary>
    /// Widget & Panel locking/unlocking and navigation system. Allows for either single-click / single-selection. 
    /// Or confirm-based (selection, then confirmation via the interact button).
    /// </summary>
    public class PCUISelectableTree : PCUIViewExpanded
    {
        public float AnimationSpeed;
        public float MaxGroupElementsAmount;
        
        protected PCUISelectableGroup CurrentFocusGroup;
        private PCUISelectableGroup HalfHiddenGroup;
        [SerializeField]
        protected PCUISelectableGroup GroupPrefab;
        public PCUISelectableGroup RootGroup;
        
        private PCUISelectableTree.PCUISelectableGroupStateData HiddenStateData;
        private PCUISelectableTree.PCUISelectableGroupStateData HalfHiddenStateData;
        private PCUISelectableTree.PCUISelectableGroupStateData ActiveStateData;
        
        [SerializeField]
        private RectTransform ActiveStateRect;
        [SerializeField]
        private RectTransform HalfHiddenStateRect;
        [SerializeField]
        private RectTransform HiddenStateRect;
        
        [HideInInspector] public Action DeselectedSelectables;
        
        /// <summary>
        /// Establishes basic connection and parent objects for the hierarchy tree.
        /// </summary>
        protected void SetupTreeRelations()
        {
            DefineValues();
            
            /// Root's parent is null.
            RootGroup.Initialize(this);

            CurrentFocusGroup = RootGroup;
            MoveGroupToActive(RootGroup);
            CurrentFocusGroup.SetGroupFocus(true);
        }

        /// <summary>
        /// Sets view focus on given group.
        /// </summary>
        /// <param name="group"> Group to focus view on. </param>
        public void FocusGroup(PCUISelectableGroup group)
        {
            // Groups are animated only for direct parent-child moves; focus itself always changes.
            if (CurrentFocusGroup != group)
                MoveGroups(CurrentFocusGroup, group);

            CurrentFocusGroup.SetGroupFocus(false);
            CurrentFocusGroup = group;
            group.SetGroupFocus(true);
        }

        /// <summary>
        /// Setup state of each group, regarding nesting of groups. E.g. only one group nested object.
        /// </summary>
        /// <param name="sourceGroup"> Previously selected or previously active group. </param>
        /// <param name="targetGroup"> Currently selected or currently active group. </param>
        private void MoveGroups(PCUISelectableGroup sourceGroup, PCUISelectableGroup targetGroup)
        {
            //If nested group has been lost focus, but is still active.
            if (sourceGroup == targetGroup.GetParentGroup())
            {
                if (HalfHiddenGroup)
                    MoveGroupToHidden(HalfHiddenGroup);

                MoveGroupToHalfHidden(sourceGroup);
            }
            //If nested group gets focus, parent object remains focused yet unselectable.
            else if (sourceGroup.GetParentGroup() == targetGroup)
            {
                if (targetGroup.GetParentGroup())
                    MoveGroupToHalfHidden(targetGroup.GetParentGroup());

                MoveGroupToHidden(sourceGroup);
            }
            else return;

            MoveGroupToActive(targetGroup);
        }

        /// <summary>
        /// Move group to <see cref="ESelectableGroupState.Hidden"/> state.
        /// </summary>
        /// <param name="group"> Group to move. </param>
        private void MoveGroupToHidden(PCUISelectableGroup group)
        {
            AnimateGroup(GetStateData(ESelectableGroupState.Hidden, group), group);
        }

        /// <summary>
        /// Move group to <see cref="ESelectableGroupState.Active"/> state.
        /// </summary>
        /// <param name="group"> Group to move. </param>
        private void MoveGroupToActive(PCUISelectableGroup group)
        {
            //This gets active group of root.
            if (group == RootGroup)
                AnimateGroup(GetStateData(ESelectableGroupState.HalfHidden, group), group);
            else
                AnimateGroup(GetStateData(ESelectableGroupState.Active, group), group);
        }

        /// <summary>
        /// Move group to <see cref="ESelectableGroupState.HalfHidden"/> state.
        /// </summary>
        /// <param name="group"> Group to move. </param>
        private void MoveGroupToHalfHidden(PCUISelectableGroup group)
        {
            // Uses the group-agnostic data, so nested groups also reach the half hidden rect here,
            // unlike in MoveGroupToHidden.
            AnimateGroup(GetStateData(ESelectableGroupState.HalfHidden), group);
            
            HalfHiddenGroup = group;
        }
        
        /// <summary>
        /// Animate group state.
        /// </summary>
        /// <param name="data"> State data of responding state. </param>
        /// <param name="group"> Group to animate. </param>
        public void AnimateGroup(PCUISelectableTree.PCUISelectableGroupStateData data, PCUISelectableGroup group)
        {
            // Ignoring time scale keeps the panels animating while the game is paused.
            LeanTween.move(group.gameObject, data.Transform.position, AnimationSpeed).setIgnoreTimeScale(true);
            LeanTween.alphaCanvas(group.CanvasGroup, data.AlphaValue, AnimationSpeed).setIgnoreTimeScale(true);
            
            // State is set immediately, not when the tween completes.
            group.State = data.State;
        }
        
        public PCUISelectableTree.PCUISelectableGroupStateData GetStateData(ESelectableGroupState state)
        {
            switch (state)
            {
                case ESelectableGroupState.Hidden:      return HiddenStateData;
                case ESelectableGroupState.Active:      return ActiveStateData;
                case ESelectableGroupState.HalfHidden:  return HalfHiddenStateData;
                default:                                           return HiddenStateData;
            }
        }
        
        /// <summary>
        /// Non-nested groups always map to half hidden data whatever state is asked for; nested
        /// groups fully hide instead of half hiding.
        /// </summary>
        private PCUISelectableTree.PCUISelectableGroupStateData GetStateData(ESelectableGroupState state, PCUISelectableGroup group)
        {
            if (group.IsNestedGroup)
            {
                switch (state)
                {
                    case ESelectableGroupState.Hidden:      return HiddenStateData;
                    case ESelectableGroupState.Active:      return ActiveStateData;
                    case ESelectableGroupState.HalfHidden:  return HiddenStateData;
                }
            }
            else
            {
                return HalfHiddenStateData;
            }

            return HiddenStateData;
        }

        /// <summary>
        /// Strictly greater: exactly MaxGroupElementsAmount entries need no scroll buttons.
        /// </summary>
        public bool GroupHasScrollButtons(int elementsCount) => elementsCount > MaxGroupElementsAmount;
        
        public virtual void OnDeselectSelectable()
        {
            DeselectedSelectables?.Invoke();
        }

        protected virtual void DeselectCurrentToggle()
        {
            CurrentFocusGroup.CurrentSelectableObject.IfIs<PCUISelectableObject>(@object =>
            {
                @object.SetSelected(false);
            });
        }
        
        private void DefineValues()
        {
            // Hidden fades to alpha 0; half hidden and active both stay fully opaque and differ
            // only in position.
            HiddenStateData         = new PCUISelectableGroupStateData(ESelectableGroupState.Hidden, 0, HiddenStateRect);
            HalfHiddenStateData     = new PCUISelectableGroupStateData(ESelectableGroupState.HalfHidden, 1, HalfHiddenStateRect);
            ActiveStateData         = new PCUISelectableGroupStateData(ESelectableGroupState.Active, 1, ActiveStateRect);
        }
        
        public struct PCUISelectableGroupStateData
        {
            public PCUISelectableGroupStateData(ESelectableGroupState state, float alphaValue, RectTransform transform)
            {
                State = state;
                AlphaValue = alphaValue;
                Transform = transform;
            }

            public ESelectableGroupState State;
            public float AlphaValue;
            public RectTransform Transform;
        }
    }
}
