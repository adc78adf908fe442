using System;
using System.Collections.Generic;
using System.Linq;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.UI;

namespace PC.UI
{
    /// <summary>
    /// Grouping class for <see cref="PCUISelectableTree"/>.
    /// </summary>
    [RequireComponent(typeof(CanvasGroup))]
    public class PCUISelectableGroup : SerializedMonoBehaviour
    {
        public List<PCUISelectableObject> Selectables = new List<PCUISelectableObject>();
        
        [HideInInspector]
        public bool IsNestedGroup;
        public bool Selected;
        public bool UseSeparator;
        public CanvasGroup CanvasGroup;
        public PCUISelectableObject SelectablePrefab;
        
        [SerializeField]
        private RectTransform Separator;
        public int SeparatorIndexFromEnd;
        [SerializeField]
        public ToggleGroup ToggleGroup;
        [SerializeField]
        public RectTransform Content;
        [HideInInspector]
        public ESelectableGroupState State;
        protected Action DeselectedSelectable;
        protected PCUISelectableTree SelectableTree;
        [SerializeField]
        private Button ScrollRightButton;
        [SerializeField]
        private Button ScrollLeftButton;
        [SerializeField]
        private LayoutElement MaskLayoutElement;

        private PCUISelectableObject CurrentSelectableObjectInternal;
        public PCUISelectableObject ParentSelectable { get; private set; }

        public PCUISelectableObject CurrentSelectableObject
        {
            get => CurrentSelectableObjectInternal;
            private set => CurrentSelectableObjectInternal = value;
        }

        /// <summary>
        /// Builds a new filtered list on every access; an entry counts only when its own GameObject
        /// is activeSelf, ignoring parent activity.
        /// </summary>
        private List<PCUISelectableObject> ActiveSelectables => Selectables.Where(a=>a.gameObject.activeSelf).ToList();

        protected Selectable DefaultSelectable;

        /// <summary>
        /// Groups initialization and parent objects.
        /// </summary>
        /// <param name="tree"> Main class controlling all the states. </param>
        /// <param name="parentSelectable"> Optional param for nesting Groups. </param>
        public void Initialize(PCUISelectableTree tree, PCUISelectableObject parentSelectable = null)
        {
            // Initialize may run before a CanvasGroup exists, and AnimateGroup below fades this
            // CanvasGroup.
            CanvasGroup = gameObject.GetOrAddComponent<CanvasGroup>();
            SelectableTree = tree;
            // Subscribes again on every Initialize call, so calling it twice makes the tree
            // notified twice per deselection.
            DeselectedSelectable += SelectableTree.OnDeselectSelectable;
            
            ///Initializes state of all groups, not residing in root group.
            if (SelectableTree.RootGroup != this)
            {
                // Every non-root group starts hidden with alpha 0; the root is placed by the tree
                // after its own initialization.
                PCUISelectableTree.PCUISelectableGroupStateData data = SelectableTree.GetStateData(ESelectableGroupState.Hidden);
                SelectableTree.AnimateGroup(data, this);
            }

            ///Children initialization
            InitializeChildren(tree);

            ///Scroll buttons accessibility setup depending on amount of element in a group.
            int amount = Selectables.Count(selectable => selectable.gameObject.activeSelf);
            // Counts before ParentSelectable and the mask are set; SetupMask may later turn the
            // buttons on again when content overflows.
            SetScrollButtons(SelectableTree.GroupHasScrollButtons(amount));

            ParentSelectable = parentSelectable;

            SetGroupFocus(false);
            SetupSeparator();
            SetupMask();
        }

        private void SetupSeparator()
        {
            if (Separator != null)
            {
                if (UseSeparator)
                {
                    Separator.gameObject.SetActive(true);
                    // Counts from the end of the parent's children: with 6 children and
                    // SeparatorIndexFromEnd 1, the index is 4, second to last.
                    Separator.SetSiblingIndex(Mathf.Abs(Separator.parent.childCount - SeparatorIndexFromEnd - 1));
                }
                else
                    Separator.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Toggle group controlling method. Deselects all object, except currently selected.
        /// </summary>
        /// <param name="selectable"> Tree object that was selected. </param>
        /// <param name="selected"> Defines the new state of selected object. </param>
        public void SelectToggle(PCUISelectableObject selectable, bool selected)
        {
            // Clears the previous selection silently first, then tells its listeners it was
            // deselected, only when the new call is a selection.
            if (CurrentSelectableObject != null && CurrentSelectableObject != selectable)
            {
                CurrentSelectableObject.SetSelected(false);
                if(selected && CurrentSelectableObject != selectable)
                    CurrentSelectableObject.OnSelectableValueChangedAction?.Invoke(CurrentSelectableObject, false);
                // Ensure the previous selected object has received event that it has been selected, THEN if you click on an item, when the action will pass it will also
                // Deselect said item. However, if it was somehow selected, it only reverses it after that happened.
            }
            
            selectable.SetSelected(selected);
            SetCurrentSelectable(selectable);
        }
        
        public void SetCurrentSelectable(PCUISelectableObject selectable)
        {
            // A null is ignored, so DeselectSelectables cannot clear CurrentSelectableObject; the
            // last selection is kept for GetDefaultSelectable.
            if (selectable == null) return;
            CurrentSelectableObject = selectable;
        }
        
        /// <summary>
        /// Deselect all objects within this group.
        /// </summary>
        public void DeselectSelectables()
        {
            // Deselects without navigation so clearing a child group does not refocus groups in
            // the tree.
            if (CurrentSelectableObject)
                CurrentSelectableObject.SetSelected(false, true);
            
            DeselectedSelectable?.Invoke();
            
            SetCurrentSelectable(null);
        }
        
        /// <summary>
        /// Sets or removes lock from this group.
        /// </summary>
        /// <param name="selected"> Defines whether to lock or remove lock from the group. </param>
        public void SetGroupFocus(bool selected)
        {
            Selected = selected;
        }

        /// <summary>
        /// Returns parent group.
        /// </summary>
        /// <returns> Group of the parent object. </returns>
        public PCUISelectableGroup GetParentGroup()
        {
            if (!ParentSelectable) return null;
            return ParentSelectable.ParentGroup;
        }

        /// <summary>
        /// Returns default selectable of the group, or the last selected element.
        /// </summary>
        /// <returns>The default selectabele, or the last selected element. </returns>
        public Selectable GetDefaultSelectable()
        {
            // Priority: DefaultSelectable, then the last current object, else the first active
            // entry; null when no entry is active.
            if (DefaultSelectable)
                return DefaultSelectable;

            if (ActiveSelectables.Count == 0) return null;

            if (!CurrentSelectableObject)
                return ActiveSelectables[0].Toggle;

            return CurrentSelectableObject.Toggle;
        }

        /// <summary>
        /// Masks out overflowing group elements.
        /// </summary>
        public void SetupMask()
        {
            if (Content && MaskLayoutElement)
            {
                // Layout must be rebuilt first so Content.sizeDelta reflects the current children
                // before it is compared with the maximum width.
                LayoutRebuilder.ForceRebuildLayoutImmediate(Content);
                // Overflowing content is clipped to the width of MaxGroupElementsAmount entries;
                // otherwise the mask fits the content exactly.
                MaskLayoutElement.minWidth = IsContentSizeNotEnough() ? GetContentMaxSize() : GetContentSize();
            }
                
            if (IsContentSizeNotEnough())
            {
                SetScrollButtons(true);
                // Listeners are cleared before adding, since SetupMask runs again on every Unlock
                // and would otherwise stack scroll handlers.
                ScrollLeftButton.onClick.RemoveAllListeners();
                ScrollRightButton.onClick.RemoveAllListeners();
                ScrollLeftButton.onClick.AddListener(ScrollLeft);
                ScrollRightButton.onClick.AddListener(ScrollRight);
                SetScrollableInteractability();
            }
        }
        
        private bool IsContentSizeNotEnough()
        {
            return GetContentSize() > GetContentMaxSize();
        }
        
        private void SetScrollButtons(bool active)
        {
            ScrollLeftButton.gameObject.SetActive(active);
            ScrollRightButton.gameObject.SetActive(active);
        }

        private void InitializeChildren(PCUISelectableTree tree)
        {
            // If a the Content variable is set within this class, look for Selectable objects within that. 
            // Otherwise, just look for objects within the childrens of the Group class.
            if (Content)
            {
                // Inactive children are included so hidden entries are still registered; the
                // template prefab is hidden and skipped.
                foreach (var child in Content.GetComponentsInChildren<PCUISelectableObject>(true))
                {
                    if (child == SelectablePrefab)
                        SelectablePrefab.gameObject.SetActive(false);
                    else
                        Selectables.Add(child);
                }
            }
            else
            {
                foreach (var child in GetComponentsInChildren<PCUISelectableObject>())
                    Selectables.Add(child);
            }
            
            // Order matters: the parent and tree must be set before Initialize, which may
            // initialize a child group that uses both.
            foreach (var child in Selectables)
            {
                child.RegisterParent(this);
                child.PreInitialize(tree);
                child.Initialize();
            }
        }
        
        private void ScrollRight()
        {
            // The button stays disabled until the tween ends, so repeated clicks cannot start
            // overlapping moves.
            ScrollRightButton.interactable = false;
            LeanTween.moveLocalX(Content.gameObject, ScrollAmount() + Content.localPosition.x, SelectableTree.AnimationSpeed)
                .setOnComplete(SetScrollableInteractability).setIgnoreTimeScale(true);
        }
        
        private void ScrollLeft()
        {
            ScrollLeftButton.interactable = false;
            LeanTween.moveLocalX(Content.gameObject, Content.localPosition.x - ScrollAmount(), SelectableTree.AnimationSpeed)
                .setOnComplete(SetScrollableInteractability).setIgnoreTimeScale(true);
        }
        
        private void SetScrollableInteractability()
        {
            Vector2 position = Content.anchoredPosition;
            
            // Right scrolling is allowed only while content is shifted left of its start position.
            ScrollRightButton.interactable = position.x < 0;
            // Using floats to get difference of 2 with "==" does not work..
            ScrollLeftButton.interactable = position.x >= -(Content.sizeDelta.x - GetContentMaxSize());
        }
        
        private float GetContentSize() => Content.GetComponent<RectTransform>().sizeDelta.x;
        private float GetContentMaxSize()
        {
            HorizontalLayoutGroup layoutGroup = Content.GetComponent<HorizontalLayoutGroup>();
            RectOffset padding = layoutGroup.padding;
            
            // Width of MaxGroupElementsAmount entries: with minWidth 100, 5 entries, padding 10+10
            // and spacing 4, 100*5+20+4*5-1 = 539.
            return SelectablePrefab.GetComponent<LayoutElement>().minWidth * SelectableTree.MaxGroupElementsAmount + 
                   padding.left + padding.right + layoutGroup.spacing * SelectableTree.MaxGroupElementsAmount - 1;
        }
            
        private float ScrollAmount()
        {
            RectOffset padding = Content.GetComponent<HorizontalLayoutGroup>().padding;

            // One page minus half the horizontal padding, e.g. 539 - 20/2 = 529.
            return GetContentMaxSize() - (padding.left + padding.right) / 2f;
        }
    }
}
