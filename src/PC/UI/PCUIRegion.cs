/*
 * Groups the selectable UI elements under one object into a gamepad navigation region, builds
 * explicit up/down/left/right links between them, and tells the region navigation controller when
 * the region should be entered or left. On enable, a coroutine waits one frame, scans the
 * hierarchy into a readiness cache and finds the enclosing parent region, then may enter the
 * region. While the region is current, Update compares each cached readiness with the live state
 * and, on a change, rebuilds navigation and moves the selection. Regions link to their parent
 * through an event, and a region's own button is shown only in joystick mode.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ModestTree;
using PC.ViewModels;
using UnityEngine;
using Zenject;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using PC.PCInput;

namespace PC.UI
{
    /// <summary>
    /// A MonoBehaviour that also implements ITimeClient, so it can receive OnTick calls once
    /// registered with the time manager. Dependencies come from Zenject; the navigation controller
    /// and input manager are required, while the cursor simulator and time manager may be absent.
    /// </summary>
    public class PCUIRegion : MonoBehaviour, ITimeClient
    {
        
        [field: SerializeField] public bool DoNotEnterOnInitialize { get; private set; }
        [field: SerializeField] public bool IgnoreNavigationStack { get; private set; }
        [field: SerializeField] public bool AllowNestedSelectables { get; private set; }
        [field: SerializeField] public bool IsThisTooltipRegion { get; private set; }
        [field: SerializeField] public bool EnterEvenIfNotTopRegion { get; private set; }

        [field: SerializeField]
        public bool RegionIsClosedByDeactivatingParent { get; private set; }

        [field: SerializeField] public bool IsSecondTopLevelRegionInView { get; private set; }

        /// <summary>
        /// True when either the expanded view or the plain view reports that it cannot be hidden at
        /// any time; Unity's null check makes a missing view count as false.
        /// </summary>
        public bool ViewCanNotBeHiddenAnytime =>
            (ViewExpanded && ViewExpanded.CanNotBeHiddenAnytime) || (View && View.CanNotBeHiddenAnytime);

        public bool ViewShouldBlockToolbarsViews => ViewExpanded && ViewExpanded.ShouldBlockToolbarsViews;
        /// <summary>
        /// Stays true from Initialize until the end of the delayed initialization coroutine;
        /// readiness polling is skipped during that time.
        /// </summary>
        public bool InitializationInProgress;

        [field: SerializeField] public GameObject SelectionGlow { get; private set; }
        [field: SerializeField] public List<Selectable> FirstElementsToBeSelected { get; private set; }
        [SerializeField] public bool DoNotSetChildNavigation;
        [SerializeField] public PCUIRegion ParentRegionOverride;
        [Header("Development only parameters:")]
        [SerializeField] private bool ForceNavigationRefresh;
        private PCUIRegion ParentRegion;
        private Button RegionButton;
        private PCUIViewExpanded ViewExpanded;
        private PCUIView View;
        /// <summary>
        /// Orange highlight built from 0–255 channel values divided by 255; applied as the selected
        /// color of Selectables that this class adds itself.
        /// </summary>
        static readonly Color SelectedColor = new Color(238f / 255f, 146f / 255f, 57f / 255f);
        [SerializeField] private bool GetFirstChildBasedOnPosition;
        /// <summary>
        /// The parent region subscribes its cache handler here, so that hiding this region's button
        /// updates the parent's cached readiness.
        /// </summary>
        Action<Selectable>    EventRegionButtonDisabledByControllerChange;
        
        [Inject] protected PCUIRegionNavigationController UIRegionNavigationController;
        [InjectOptional] protected PCUICursorSimulator CursorSimulator;
        [InjectOptional] private ITimeManager TimeManager;
        [Inject] private IInputManager InputManager;
        [Inject] private DiContainer DiContainer;

        /// <summary>
        /// Maps each Selectable found under this region to its readiness at the last scan or
        /// update; it is the only source of the region's children.
        /// </summary>
        private Dictionary<Selectable, bool> _ChildrenReadiness = new Dictionary<Selectable, bool>();
        /// <summary>
        /// InitializeChildrenReadiness assigns a new dictionary each time, so a reference taken
        /// from here earlier will not reflect later scans.
        /// </summary>
        public Dictionary<Selectable, bool> ChildrenReadiness => _ChildrenReadiness;

        protected virtual void Awake()
        {
            // The region's own Button is optional; when present, clicking it enters this region.
            RegionButton = GetComponent<Button>();
            
            if (RegionButton != null)
            {
                RegionButton.onClick.AddListener(EnterRegionInTheSameView);
            }

            ViewExpanded = GetComponentInParent<PCUIViewExpanded>();
            View         = GetComponentInParent<PCUIView>();

            // ViewExpanded is kept only when it is the same component as the nearest PCUIView; if
            // a different, closer view is found, the expanded view belongs to an outer level and
            // is dropped.
            if (View && ViewExpanded && View != ViewExpanded)
                ViewExpanded = null;

            UIRegionNavigationController.EventActiveControllerChangedToJoystick += OnActiveControllerChanged;

            // With the development refresh flag set, the region registers for ticks, and OnTick
            // rebuilds its cache and navigation while it is current.
            if (ForceNavigationRefresh && TimeManager != null)
                TimeManager.RegisterClient(this, 1);
        }

        private void OnDestroy()
        {
            if (ParentRegion != null)
            {
                // Removes the handler that FindParentRegion added, so the parent does not keep
                // receiving calls from a destroyed region.
                EventRegionButtonDisabledByControllerChange -= ParentRegion.OnRegionButtonDisabledByControllerChange;
            }
                
            UIRegionNavigationController.EventActiveControllerChangedToJoystick -= OnActiveControllerChanged;
        }

        protected virtual void OnEnable()
        {
            Initialize(!DoNotEnterOnInitialize);
        }

        protected virtual void OnDisable()
        {
            // Objects are disabled during a reload or quit, so navigation changes are skipped
            // then.
            if (PCGameController.gameReloadingOrQuitting)
                return;

            if (ViewCanNotBeHiddenAnytime)
                UIRegionNavigationController.IsNonHideableViewVisible = false;

            // A region that has at least one cached child and is the current non-tooltip region
            // ends navigation at top level when disabled; an empty cache means the region was
            // never scanned, so this is skipped.
            if ((IsTopLevelRegion() || EnterEvenIfNotTopRegion) && _ChildrenReadiness.Count > 0)
            {
                if (UIRegionNavigationController.CurrentRegion == this && !IsThisTooltipRegion)
                {
                    UIRegionNavigationController.TopLevelRegionExit();
                    return;
                }
            }

            // A nested current region hands the focus back to its parent, or resets navigation
            // when the parent is itself inactive. ParentRegion is not null here because
            // IsTopLevelRegion returned false.
            if (!IsTopLevelRegion())
            {
                if (UIRegionNavigationController.CurrentRegion == this)
                {
                    if (ParentRegion.isActiveAndEnabled)
                        EnterParentRegion();
                    else
                        UIRegionNavigationController.ResetNavigation();
                }
            }
        }

        protected virtual void Update()
        {
            // Only the current region polls its children, so readiness is not checked in regions
            // that do not have focus.
            if (UIRegionNavigationController.CurrentRegion == this)
                CheckChildrenReadinessChange();
        }

        public void OnTick(int tickFrequency)
        {
            if (UIRegionNavigationController.CurrentRegion == this)
            {
                // The cache is rebuilt before navigation, because SetNavigationForReadyChildren
                // reads only the cached keys.
                InitializeChildrenReadiness();
                SetNavigationForReadyChildren();
            }
        }

        private void Initialize(bool enterRegionOnInitialize)
        {
            InitializationInProgress = true;
            // Button visibility is applied right away, while the scan and any entry wait for the
            // coroutine to resume after one frame.
            StartCoroutine(InitializeWithDelay(enterRegionOnInitialize));
            ToggleRegionButtonVisibility(UIRegionNavigationController.IsJoystick);
        }

        public void EnterParentRegion()
        {
            // Returns focus to the parent region and passes this region's button, which the parent
            // holds as one of its children.
            UIRegionNavigationController.EnterRegion(ParentRegion, RegionButton, ERegionNavigationType.WithinTheSameView, null);
        }

        public void EnterRegionInTheSameView()
        {
            // Used as the region button's click handler; the first ready child becomes the target
            // selection.
            UIRegionNavigationController.EnterRegion(this, GetFirstReadyChild(), ERegionNavigationType.WithinTheSameView, null);
        }

        public void EnterRegionInNextViewWithToggle(bool newToggleValue)
        {
            // Acts only when the toggle is switched on, the region is active, and joystick input
            // is in use.
            if (isActiveAndEnabled && newToggleValue && UIRegionNavigationController.IsJoystick)
                UIRegionNavigationController.EnterRegion(this, GetFirstReadyChild(), ERegionNavigationType.MoveToNextView, null);
        }

        public void EnterRegionInFirstView()
        {
            // The cache is rebuilt first so that the first ready child reflects the current
            // hierarchy even if this region has not been polled yet.
            InitializeChildrenReadiness();
            UIRegionNavigationController.EnterRegion(this, GetFirstReadyChild(), ERegionNavigationType.FirstViewOpened, null);
        }

        public void EnterNestableTooltipRegion()
        {
            UIRegionNavigationController.EnterRegion(this, GetFirstReadyChild(), ERegionNavigationType.MoveToNextView, null);
        }

        public void HideExpandedView()
        {
            if (ViewExpanded != null && ViewExpanded.CanBeHiddenOnCancel)
                ViewExpanded.Hide();
        }

        public void HideView()
        {
            if (View && View.CanBeHiddenOnCancel)
                View.Hide();
        }

        public bool IsTopLevelRegion()
        {
            return ParentRegion == null;
        }

        /// <summary>
        /// FirstElementsToBeSelected are tried in list order and the first ready one wins.
        /// Otherwise a position-based pick is used when enabled, and failing that the first ready
        /// child in cache order. Returns null when nothing is ready.
        /// </summary>
        public Selectable GetFirstReadyChild()
        {
            if (!FirstElementsToBeSelected.IsNullOrEmpty())
            {
                foreach (var firstChild in FirstElementsToBeSelected)
                {
                    if (IsSelectableReady(firstChild))
                        return firstChild;
                }
            }

            var readyChildren = GetReadyChildren();

            if (readyChildren.Length == 0)
                return null;

            if (GetFirstChildBasedOnPosition)
            {
                // Example: ready children at world positions (0,5), (0,10) and (3,20): the minimum
                // x is 0, both x=0 children are kept, and the one with the largest y, (0,10), is
                // returned. Approximate comparison keeps x and y values that differ only by float
                // error.
                float minXPosition = readyChildren.Min(child => child.transform.position.x);

                List<Selectable> leftmostChildren = readyChildren.Where(child => Mathf.Approximately(child.transform.position.x, minXPosition)).ToList();

                float maxYPosition = leftmostChildren.Max(child => child.transform.position.y);

                Selectable topMostChild = leftmostChildren.FirstOrDefault(child => Mathf.Approximately(child.transform.position.y, maxYPosition));

                // topMostChild is always one of leftmostChildren because maxYPosition came from
                // that list, so it is returned whenever the position option is on.
                if (topMostChild != null)
                    return topMostChild;
            }

            return readyChildren[0];
        }

        public virtual void OnRegionEntered()
        {
            ActivateSelectionGlow(true);
        }

        public virtual void OnRegionExited()
        {
            ActivateSelectionGlow(false);
        }

        public void ActivateSelectionGlow(bool shouldItBeActive)
        {
            // The glow is shown only with joystick input; leaving a region turns it off under the
            // same condition.
            if (SelectionGlow != null && InputManager.IsJoystick)
                SelectionGlow.TrySetActive(shouldItBeActive);
        }

        private void OnActiveControllerChanged(bool changedToJoystick)
        {
            ToggleRegionButtonVisibility(changedToJoystick);
        }

        private void ToggleRegionButtonVisibility(bool shouldBeVisible)
        {
            if (RegionButton != null)
            {
                // The button and its image are enabled only in joystick mode, so with a mouse the
                // region cannot be picked as a single element.
                RegionButton.enabled = shouldBeVisible;

                // The parent's handler sets its cached readiness to false. The disabled button is
                // no longer ready either, so the parent's poll sees no difference and does not
                // reselect or rebuild navigation for it.
                if (!shouldBeVisible)
                    EventRegionButtonDisabledByControllerChange?.Invoke(RegionButton);

                if (RegionButton.image != null)
                    RegionButton.image.enabled = shouldBeVisible;
            }
        }

        private void OnRegionButtonDisabledByControllerChange(Selectable disabledRegionButton)
        {
            // Only buttons already in this region's cache are updated; unknown keys are ignored
            // instead of being added.
            if (_ChildrenReadiness.ContainsKey(disabledRegionButton))
                _ChildrenReadiness[disabledRegionButton] = false;
        }
        
        private void CheckChildrenReadinessChange()
        {
            // Polling waits until the delayed scan has finished, so it does not compare a cache
            // that is still being built.
            if (_ChildrenReadiness == null || InitializationInProgress)
                return;

            foreach (var child in _ChildrenReadiness)
            {
                var selectable     = child.Key;
                var cachedReadiness = child.Value;
                var currentReadiness  = IsSelectableReady(selectable);
                
                if (currentReadiness != cachedReadiness)
                {
                    ChildReadinessChanged(selectable, currentReadiness);
                    // At most one change is handled per frame, and the loop stops right after
                    // ChildReadinessChanged has written to the dictionary being enumerated;
                    // remaining changes are found on later frames.
                    break;
                }
            }
        }

        private void ChildReadinessChanged(Selectable changedSelectable, bool currentReadiness)
        {
            // With mouse input the cache is not updated, so the difference remains and is found
            // again on each frame until joystick input is active.
            if (!UIRegionNavigationController.IsJoystick)
                return;

            _ChildrenReadiness[changedSelectable] = currentReadiness;
            SetNavigationForReadyChildren();

            if (currentReadiness)
                RefreshSelectionOnCurrentSelected(changedSelectable);
            else
                SelectNeighbouringSelectable(changedSelectable);

            // When no child is ready after the change, focus leaves the region: the navigation
            // controller exits at top level, or the parent region is entered at its first ready
            // child.
            if (GetFirstReadyChild() == null)
            {
                if (IsTopLevelRegion())
                    UIRegionNavigationController.TopLevelRegionExit();
                else
                    UIRegionNavigationController.EnterRegion(ParentRegion, ParentRegion.GetFirstReadyChild(), ERegionNavigationType.WithinTheSameView, null);
            }
        }

        private void RefreshSelectionOnCurrentSelected(Selectable activatedSelectable)
        {
            var currentSelected = EventSystem.current.currentSelectedGameObject;

            if (currentSelected == null)
            {
                // When nothing is selected, the child that has just become ready takes the
                // selection.
                activatedSelectable.Select();
                return;
            }
            
            var selectableComponentOnCurrent = currentSelected.GetComponent<Selectable>();

            // Calling OnSelect again on the element that is already selected lets it refresh its
            // selected state now that navigation has been rebuilt.
            if (selectableComponentOnCurrent != null)
                selectableComponentOnCurrent.OnSelect(null);
        }
        
        private void SelectNeighbouringSelectable(Selectable changedSelectable)
        {
            // The selection moves only when the child that lost readiness was the one selected.
            if (EventSystem.current.currentSelectedGameObject != changedSelectable.gameObject)
                return;
            
            // The changed child no longer passes IsSelectableReady, so it is added back explicitly
            // so that its position among the ready children can be found.
            var sortedAcceptableSelectables = _ChildrenReadiness.Keys.Where(selectable => IsSelectableReady(selectable) || selectable == changedSelectable).ToArray();
            int changedSelectableIndex      = sortedAcceptableSelectables.IndexOf(changedSelectable);
            Selectable neighbouringSelectable = null;
            
            if (changedSelectableIndex == -1)
                return;
            
            // Prefers the previous entry, and uses the next one when the changed child is first.
            // Example: with [A, B, C], losing B selects A and losing A selects B. When the changed
            // child is the only entry, nothing is selected.
            if (changedSelectableIndex > 0)
                neighbouringSelectable = sortedAcceptableSelectables[changedSelectableIndex - 1];
            else if (sortedAcceptableSelectables.Length > 1)
                neighbouringSelectable = sortedAcceptableSelectables[1];
            
            if (neighbouringSelectable != null)
            {
                neighbouringSelectable.Select();
                neighbouringSelectable.OnSelect(null);
            }
        }

        private IEnumerator InitializeWithDelay(bool enterRegionOnInitialize)
        {
            var currentSelectable = default(Selectable);

            if (enterRegionOnInitialize)
            {
                // The element selected before the wait is captured now and passed to EnterRegion
                // as the previous selection after the wait.
                var current = EventSystem.current.currentSelectedGameObject;

                if (current != null)
                {
                    currentSelectable = current.GetComponent<Selectable>();

                }

                if (ViewCanNotBeHiddenAnytime)
                {
                    // A view that cannot be hidden forces joystick input mode and raises the
                    // controller's flag, which OnDisable clears again.
                    InputManager.InputMode = EInputMode.Joystick;
                    UIRegionNavigationController.IsNonHideableViewVisible = true;
                }
            }
            
            // The scan and parent lookup are deferred by one frame, so they see the hierarchy
            // after the current frame has finished.
            yield return null;
            
            InitializeChildrenReadiness();
            FindParentRegion();

            if (enterRegionOnInitialize)
            {
                var firstChild = GetFirstReadyChild();
                
                if ((IsTopLevelRegion() || EnterEvenIfNotTopRegion) && firstChild != null)
                {
                    // JoystickIsPreparedToBuild is used once: when it is set, the flag is cleared
                    // and this region is not entered.
                    if (InputManager.JoystickIsPreparedToBuild)
                        InputManager.JoystickIsPreparedToBuild = false;
                    else
                        UIRegionNavigationController.EnterRegion(this, firstChild,
                            ERegionNavigationType.FirstViewOpened, currentSelectable);
                }
            }
            
            InitializationInProgress = false;
        }

        private void FindParentRegion()
        {
            // Tooltip regions and objects with no parent transform never get a parent region, so
            // they count as top level.
            if (transform.parent == null || IsThisTooltipRegion)
                return;
            
            var parentRegion = default(PCUIRegion);

            if (ParentRegionOverride != null)
                parentRegion = ParentRegionOverride;
            else
                parentRegion = transform.parent.GetComponentInParent<PCUIRegion>();

            if (parentRegion != null)
            {
                ParentRegion = parentRegion;
                
                // Removing the handler before adding it keeps a single subscription, even though
                // FindParentRegion runs on every enable.
                EventRegionButtonDisabledByControllerChange -= ParentRegion.OnRegionButtonDisabledByControllerChange;
                EventRegionButtonDisabledByControllerChange += ParentRegion.OnRegionButtonDisabledByControllerChange;
            }
        }

        public void InitializeChildrenReadiness()
        {
            // A new dictionary replaces the old one, and each entry's value is the readiness at
            // the time of the scan.
            _ChildrenReadiness = GetAndInitializeSelectablesOfTransform(transform)
                .ToDictionary(selectable => selectable, IsSelectableReady);
        }

        /// <summary>
        /// Walks direct children in transform order and recurses. Subtrees tagged for gamepad
        /// ignore are skipped, Scrollbars are never collected, and the subtree of a nested
        /// PCUIRegion is left to that region while the region's own Selectable is collected here.
        /// </summary>
        private List<Selectable> GetAndInitializeSelectablesOfTransform(Transform transformToSearch)
        {
            var selectables = new List<Selectable>();

            foreach (Transform child in transformToSearch)
            {
                if (ShouldTransformBeIgnored(child))
                    continue;

                var selectableComponent = child.GetComponent<Selectable>();

                if (selectableComponent != null && !(selectableComponent is Scrollbar))
                    selectables.Add(selectableComponent);

                if (child.GetComponent<PCUIRegion>() == null)
                {
                    // Descends below an element that is itself a Selectable only when
                    // AllowNestedSelectables is set; plain containers are always searched.
                    if (selectableComponent == null || AllowNestedSelectables)
                        selectables.AddRange(GetAndInitializeSelectablesOfTransform(child));
                }

                // Runs for every child that is not ignored, including nested regions, after its
                // subtree has been collected.
                AddSelectAndDeselectHandlerIfNecessary(child, selectableComponent, selectables);
            }

            return selectables;
        }

        private bool ShouldTransformBeIgnored(Transform transformToCheck)
        {
            return transformToCheck.CompareTag("IgnoreThisAndChildrenForGamepad");
        }
        
        private void AddSelectAndDeselectHandlerIfNecessary(Transform childTransform,
                                                            Selectable selectableComponent,
                                                            List<Selectable> selectables)
        {
            // Applies only to objects with a fixed tooltip that do not have the handler yet, so
            // repeated scans do not add a second Selectable or handler.
            if (childTransform.GetComponent<VM.IFixedTooltip>() == null || childTransform.GetComponent<PCUISelectAndDeselectHandler>() != null)
                return;

            if (selectableComponent == null)
            {
                // A Selectable is added so that a fixed tooltip with no control can still receive
                // gamepad focus; its first child Image becomes the graphic that shows the
                // highlight.
                var component = childTransform.gameObject.AddComponent<Selectable>();
                SetSelectedColor(component);
                component.targetGraphic = component.GetComponentInChildren<Image>();
                
                selectables.Add(component);
            }

            // The handler is created through the DI container so its dependencies are injected.
            // Its presence also makes IsSelectableReady and the direction search accept the
            // element when it is not interactable.
            DiContainer.InstantiateComponent(typeof(PCUISelectAndDeselectHandler), childTransform.gameObject);
        }
        
        private void SetSelectedColor(Selectable selectable)
        {
            // ColorBlock is a struct, so it is copied, changed, and assigned back for the new
            // color to apply.
            var mainColor = selectable.colors;
            mainColor.selectedColor = SelectedColor;
            selectable.colors       = mainColor;

            if (selectable is VM.UI.VMMultiGraphicButton multiGraphicButton)
            {
                foreach (var graphic in multiGraphicButton.AdditionalTargetGraphics)
                {
                    // Text graphics on multi-graphic buttons and toggles are skipped, so only the
                    // other graphics take the orange selected color.
                    if (graphic.Graphic is TMPro.TextMeshProUGUI)
                        continue;
                        
                    graphic.Colors.selectedColor = SelectedColor;
                }
            }
            else if (selectable is VM.UI.VMMultiGraphicToggle multiGraphicToggle)
            {
                foreach (var graphic in multiGraphicToggle.AdditionalTargetGraphics)
                {
                    if (graphic.Graphic is TMPro.TextMeshProUGUI)
                        continue;
                        
                    graphic.Colors.selectedColor = SelectedColor;
                }
            }
        }

        public void SetNavigationForReadyChildren()
        {
            // With DoNotSetChildNavigation set, the children's navigation is left as it is.
            if (DoNotSetChildNavigation)
                return;

            var readyChildren = GetReadyChildren();
            // Collects nested selectables whose navigation has already been set from their main
            // toggle, so that later iterations skip them.
            var alreadySetSelectables = new List<Selectable>();

            if (IsThisTooltipRegion && readyChildren.Length > 1)
            {
                // Line navigation for single line tooltips
                SetNavigationForReadyChildrenInTooltip();
                return;
            }
            
            foreach (var selectable in readyChildren)
            {
                if (alreadySetSelectables.Contains(selectable))
                    continue;

                // Every ready child gets Explicit navigation, so movement stays within the links
                // built here.
                var navigation = new Navigation() { mode = Navigation.Mode.Explicit };
                var manualNavigation = selectable.GetComponent<PCUISelectableManualNavigation>();
                var nestedSelectablesNavigation = selectable.GetComponent<PCUINestedSelectablesNavigation>();

                if (manualNavigation != null)
                {
                    // Each direction uses its own manual navigation data, which can fall back to
                    // the automatic search.
                    navigation.selectOnDown = GetProperSelectableInDirection(selectable, readyChildren, manualNavigation.DownNavigationData, Vector3.down);
                    navigation.selectOnUp = GetProperSelectableInDirection(selectable, readyChildren, manualNavigation.UpNavigationData, Vector3.up);
                    navigation.selectOnLeft = GetProperSelectableInDirection(selectable, readyChildren, manualNavigation.LeftNavigationData, Vector3.left);
                    navigation.selectOnRight = GetProperSelectableInDirection(selectable, readyChildren, manualNavigation.RightNavigationData, Vector3.right);
                    
                }
                else if (nestedSelectablesNavigation != null)
                {
                    if (nestedSelectablesNavigation.MyToggleGroup != null && !nestedSelectablesNavigation.NestedSelectables.IsNullOrEmpty())
                    {
                        // The up/down chain is built from the active
                        // PCUINestedSelectablesNavigation components under the toggle group, in
                        // hierarchy order, whether or not they are ready.
                        var toggleGroupComponents = nestedSelectablesNavigation.MyToggleGroup.GetComponentsInChildren<PCUINestedSelectablesNavigation>();
                        var toggleSelectables = new List<Selectable>();

                        foreach (var component in toggleGroupComponents)
                        {
                            toggleSelectables.Add(component.GetComponent<Selectable>());
                        }

                        int currentSelectableToggleIndex = toggleSelectables.IndexOf(nestedSelectablesNavigation.MainSelectable as Toggle);

                        // Example: in a group of three toggles, index 0 gets down to index 1 and
                        // no up, index 2 gets up to index 1 and no down, and index 1 links to
                        // both.
                        if (currentSelectableToggleIndex == 0) // First in the group
                        {
                            navigation.selectOnUp = null;
                            navigation.selectOnDown = toggleSelectables.Count > 1 ? toggleSelectables[currentSelectableToggleIndex + 1] : null;
                        }
                        else if (currentSelectableToggleIndex == toggleSelectables.Count - 1) // Last in the group
                        {
                            navigation.selectOnUp = toggleSelectables[currentSelectableToggleIndex - 1];
                            navigation.selectOnDown = null;
                        }
                        else
                        {
                            navigation.selectOnUp = toggleSelectables[currentSelectableToggleIndex - 1];
                            navigation.selectOnDown = toggleSelectables[currentSelectableToggleIndex + 1];
                        }

                        // Set left and right navigation on all Nested Selectables
                        foreach (var nestedSelectable in nestedSelectablesNavigation.NestedSelectables)
                        {
                            var nestedNavigation = new Navigation() { mode = Navigation.Mode.Explicit };
                            int nestedSelectableIndex = nestedSelectablesNavigation.NestedSelectables.IndexOf(nestedSelectable);
                            
                            // The nested row links leftward back to the main toggle from its first
                            // element, and rightward to the next element with no link past the
                            // last. Each nested element shares the main toggle's up and down
                            // targets.
                            nestedNavigation.selectOnLeft = nestedSelectableIndex == 0 ? nestedSelectablesNavigation.MainSelectable : nestedSelectablesNavigation.NestedSelectables[nestedSelectableIndex - 1];
                            nestedNavigation.selectOnRight = nestedSelectableIndex == nestedSelectablesNavigation.NestedSelectables.Count - 1 ? null : nestedSelectablesNavigation.NestedSelectables[nestedSelectableIndex + 1];
                            nestedNavigation.selectOnUp = navigation.selectOnUp;
                            nestedNavigation.selectOnDown = navigation.selectOnDown;
                            
                            nestedSelectable.navigation = nestedNavigation;
                            alreadySetSelectables.Add(nestedSelectable);
                        }

                        navigation.selectOnLeft = null;
                        // The main toggle enters its row of nested selectables to the right and
                        // has no left link.
                        navigation.selectOnRight = nestedSelectablesNavigation.NestedSelectables[0];
                        
                    }
                }
                else
                {
                    // Elements without a navigation component get the nearest suitable ready child
                    // in each of the four directions.
                    navigation.selectOnDown = AutomaticFindSelectableInDirection(selectable, readyChildren, Vector3.down);
                    navigation.selectOnUp = AutomaticFindSelectableInDirection(selectable, readyChildren, Vector3.up);
                    navigation.selectOnLeft = AutomaticFindSelectableInDirection(selectable, readyChildren, Vector3.left);
                    navigation.selectOnRight = AutomaticFindSelectableInDirection(selectable, readyChildren, Vector3.right);
                }
                
                selectable.navigation = navigation;
            }
        }

        private void SetNavigationForReadyChildrenInTooltip()
        {
            var readyChildren = GetReadyChildren();
            
            // Builds a loop where left and up go back one element, right and down go forward one,
            // and the ends wrap around. Example with three children: index 0 goes back to 2 and
            // forward to 1, and index 2 goes forward to 0. The caller ensures there are at least
            // two children.
            for (int i = 0; i < readyChildren.Length; i++)
            {
                var navigation = new Navigation() { mode = Navigation.Mode.Explicit };

                if (i == 0)
                {
                    navigation.selectOnLeft = navigation.selectOnUp = readyChildren.Last();
                    navigation.selectOnRight = navigation.selectOnDown = readyChildren[1];
                }
                else if (i == readyChildren.Length - 1)
                {
                    navigation.selectOnLeft = navigation.selectOnUp = readyChildren[i - 1];
                    navigation.selectOnRight = navigation.selectOnDown = readyChildren[0];
                }
                else
                {
                    navigation.selectOnLeft = navigation.selectOnUp = readyChildren[i - 1];
                    navigation.selectOnRight = navigation.selectOnDown = readyChildren[i + 1];
                }

                readyChildren[i].navigation = navigation;
            }
        }

        private Selectable GetProperSelectableInDirection(Selectable client, Selectable[] acceptableSelectables, DirectionNavigationData navigationData, Vector3 direction)
        {
            // Missing data or Automatic mode falls back to the geometric search over the same
            // ready children.
            if (navigationData == null || navigationData.NavigationMode == ENavigationMode.Automatic)
                return AutomaticFindSelectableInDirection(client, acceptableSelectables, direction);

            Selectable targetSelectable = null;

            // Takes the first listed target that is active and enabled; later targets are
            // fallbacks.
            foreach (var target in navigationData.NavigationTargets)
            {
                if (target.isActiveAndEnabled)
                {
                    targetSelectable = target;
                    break;
                }
            }

            // An explicit target is returned only when it is one of this region's ready children;
            // otherwise a warning is logged and the direction has no link. Any mode other than
            // Automatic or Explicit also leaves the direction empty.
            if (navigationData.NavigationMode == ENavigationMode.Explicit && targetSelectable != null)
            {
                if (acceptableSelectables.Contains(targetSelectable))
                {
                    return targetSelectable;
                }
                else
                {
                    Debug.LogWarning("Navigation target of " + client.name + " is not a member of the same region.");
                    return null;
                }
            }

            return null;
        }

        /// <summary>
        /// Retrieve the Selectable in the given Direction.
        /// </summary>
        protected virtual Selectable AutomaticFindSelectableInDirection(Selectable originalSelectable, Selectable[] acceptableSelectables, Vector3 direction)
        {
            // The direction is rotated into the element's local space to find the starting point
            // on its own edge, while candidates are compared in world space.
            direction = direction.normalized;

            var localDir = Quaternion.Inverse(originalSelectable.transform.rotation) * direction;
            var pos = originalSelectable.transform.TransformPoint(GetPointOnRectEdge(originalSelectable.transform as RectTransform, localDir));
            var maxScore = Mathf.NegativeInfinity;
            Selectable bestPick = null;

            for (var index = 0; index < acceptableSelectables.Length; ++index)
            {
                var selectable = acceptableSelectables[index];

                if (selectable == originalSelectable)
                    continue;

                // Skips candidates that are not interactable and have no select/deselect handler,
                // and those whose navigation mode is None.
                if (!selectable.IsInteractable() && selectable.GetComponent<PCUISelectAndDeselectHandler>() == null)
                    continue;

                if (selectable.navigation.mode == Navigation.Mode.None)
                    continue;

                var selRect = selectable.transform as RectTransform;
                var selCenter = selRect != null ? (Vector3)selRect.rect.center : Vector3.zero;
                var myVector = selectable.transform.TransformPoint(selCenter) - pos;

                // Value that is the distance out along the direction.
                var dot = Vector3.Dot(direction, myVector);

                // Skip elements that are in the wrong direction or which have zero distance.
                // This also ensures that the scoring formula below will not have a div by zero error.
                if (dot <= 0)
                    continue;

                // This scoring function has two priorities:
                // - Score higher for positions that are closer.
                // - Score higher for positions that are located in the right direction.
                // This scoring function combines both of these criteria.

                var score = dot / myVector.sqrMagnitude;

                // The score is dot over the squared distance, which is the cosine of the angle
                // divided by the distance. Example: straight ahead at distance 2 scores 0.5, while
                // 45 degrees off at distance 1 scores about 0.707 and wins.
                if (score > maxScore)
                {
                    maxScore = score;
                    bestPick = selectable;
                }
            }

            return bestPick;
        }

        /// <summary>
        /// Returns a local point on the rect's edge in the given direction. Dividing by the larger
        /// absolute component puts that component at 1. Example: a 100x40 rect centered at the
        /// origin gives (0,-20) for down and the corner (50,20) for (1,1). A missing RectTransform
        /// yields the pivot.
        /// </summary>
        private Vector3 GetPointOnRectEdge(RectTransform rectTransform, Vector2 direction)
        {
            if (rectTransform == null)
                return Vector3.zero;
            if (direction.IsNotZero())
                direction /= Mathf.Max(Mathf.Abs(direction.x), Mathf.Abs(direction.y));
            direction = rectTransform.rect.center + Vector2.Scale(rectTransform.rect.size, direction * 0.5f);
            return direction;
        }

        private bool IsSelectableReady(Selectable selectable)
        {
            // Ready means the Selectable exists under Unity's null check, is active and enabled,
            // and is interactable or has a select/deselect handler.
            return selectable && selectable.isActiveAndEnabled && (selectable.IsInteractable() || selectable.GetComponent<PCUISelectAndDeselectHandler>());
        }

        private Selectable[] GetReadyChildren()
        {
            // Filters the cached keys by their current state rather than the cached values, so new
            // children are only found by rescanning.
            return _ChildrenReadiness.Keys.Where(IsSelectableReady).ToArray();
        }

        /// <summary>
        /// A public entry point that rebuilds navigation from the existing cache without rescanning
        /// the hierarchy.
        /// </summary>
        public void RefreshChildrenNavigation()
        {
            SetNavigationForReadyChildren();
        }
    }
}
