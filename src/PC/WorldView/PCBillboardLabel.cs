/*
 * Shows a world-space billboard made of a background sprite, an icon and a text mesh, parented to
 * a scene transform. Each frame it turns to face the main camera, grows with distance and reacts
 * to hover, click, double-click and drag. Initialize has to run before the label is used, because
 * positioning, input and sub-billboards read the controllers and transforms it stores.
 * OnLateUpdate is not a Unity message name, so the owner has to call it every frame; it applies
 * visuals, hover, collider placement and any pending sub-billboard refresh. Enabled labels
 * register in static sets and ask the cluster manager and the UI billboards view to regroup, and
 * disabling reverses this. A bound deposit group feeds its events into a dirty flag, and that flag
 * rebuilds a priority icon or state warnings on the next late update.
 */
using PC.Buildings;
using PC.Logistics;
using static PC.PCStructureStateData;
using PC.PCInput;
using PC.TerrainGrid;
using PC.UI;
using Sirenix.OdinInspector;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Zenject;
using System.Linq;

namespace PC.WorldView
{
    /// <summary>
    /// Reports a fixed 1 by 1 footprint with BannerHeight as its height through
    /// IVisibleObjectInstance.
    /// </summary>
    public class PCBillboardLabel : SerializedMonoBehaviour, IVisibleObjectInstance
    {
        #region Action

        /// <summary>
        /// Raised by a single click in OnMouseUp, or by the UI submit button while the mouse is
        /// over the collider.
        /// </summary>
        public Action EventBillboardClicked;
        /// <summary>
        /// Raised at most once per press, when a drag first reaches a tile other than the one under
        /// the pointer at press time.
        /// </summary>
        public Action EventBillboardMoved;
        /// <summary>
        /// Raised only when the hovered state actually flips, and carries the new value.
        /// </summary>
        public Action<bool> EventBillboardHoverChanged;
        /// <summary>
        /// Raised after BindDepositGroup has subscribed to a different group; OnDestroy clears it,
        /// but ClearEvents does not.
        /// </summary>
        public Action EventDepositGroupBinded;
        #endregion

        #region [Serialize]

        /// <summary>
        /// Kept off for one frame after Start and after each OnEnable; when it sits on another
        /// object, OnLateUpdate moves that object each frame.
        /// </summary>
        [SerializeField]
        private BoxCollider BoxCollider;
                
        [SerializeField]
        private Rigidbody MyRigidbody;

        public SpriteRenderer BackgroundSpriteRenderer;
        public SpriteRenderer IconSpriteRenderer;
        public GameObject PriorityIcon;
        public GameObject WarningIcon;
        public TextMesh Text;
        /// <summary>
        /// Initialize overwrites the inspector value with the opposite of
        /// IsResourceDepositBillboard; when true, Refresh upper-cases and wraps the text.
        /// </summary>
        public bool FitAndFixText;

        public Transform ParentTransform;
        /// <summary>
        /// The resting local position set by SetOffset; UpdateVisuals eases toward this plus
        /// AdditionalOffset.
        /// </summary>
        public Vector3 PositionOffset;
        public Vector3 AdditionalOffset;

        private Vector3 NewPos;

        /// <summary>
        /// These defaults are read from the prefab's current transforms in Initialize, before any
        /// scaling is applied.
        /// </summary>
        private Vector3 DefaultIconPosition;
        private Vector3 DefaultTextPosition;
        /// <summary>
        /// Holds the last background color applied, so Refresh writes the renderer only when the
        /// color changes.
        /// </summary>
        private Color DefaultColor;
        public List<Renderer> Renderers = new List<Renderer>();

        [SerializeField]
        private Vector3 CenteredTextPosition = new Vector3(0f, 1.5f, 0f);

        
        /// <summary>
        /// Icon position and scale used when the label has no text, so the icon fills the banner on
        /// its own.
        /// </summary>
        [SerializeField]
        private Vector3 CenteredIconPosition;

        [SerializeField]
        private Vector3 CenteredIconScale;

        [HideInInspector]
        public float IconRotationSpeed;

        private Vector3 DefaultIconScale;
        private Transform IconSpriteTransform;

        private Vector3 DefaultTextScale;
        private Transform TextTransform;

        private Transform ThisTransform;
        private string CurrentString = "";

        private Vector3 DefaultScale = Vector3.one;
        private float BannerHeight = 10f;
        private float ContentScaleMultiplier = 1f;
        private float FontRescale = 1f;
        private bool WasMouseDown;
        private bool WasMouseDragged;
        private bool Hovered;
        /// <summary>
        /// Stays at -1 when the prefab icon had no sprite, and that turns off width-based rescaling
        /// of replacement icons.
        /// </summary>
        private float DefaultIconSpriteWidth = -1f;
        private bool Highlighted;
        private bool IsMouseOver;
        /// <summary>
        /// Unscaled time of the last single click; it is reset to 0 after a double-click so a third
        /// quick click counts as a single click again.
        /// </summary>
        private float LastClickTimestamp;
        /// <summary>
        /// Countdown before position easing starts; see UpdateVisuals.
        /// </summary>
        private int TicksToSetNewPos = 2;
        /// <summary>
        /// False until the first OnLateUpdate; until then visuals update even if the icon is not
        /// visible, and OnEnable skips its alpha refresh.
        /// </summary>
        private bool WasFirstLateUpdate;

        [SerializeField]
        private float HoveredAlpha = 0.75f;

        /// <summary>
        /// Target tile at mouse press; a drag only counts once the target tile differs from it.
        /// </summary>
        private PCTerrainGridTile DownTile;
        private PCTerrainGridTile PrevDragTile;
        private PCWorldViewController WorldViewController;

        private PCTerrainGridController GridController;
        private PCTerrainGridSelectionController TerrainGridSelectionController;

        //SubBillboards
        public PCBillboards SubBillboards;
        public bool IsResourceDepositBillboard;
        public bool IsDepositGroupBillboard;
        public PCDepositGroup DepositGroup;
        public bool OnlyYAsix;
        public bool BillboardsGroupElement;

        /// <summary>
        /// Coalesces any number of deposit group events into a single RefreshSubBillboards in the
        /// next OnLateUpdate.
        /// </summary>
        private bool DoRefreshSubBillboards;

        [SerializeField]
        private GameObject AdditionalEffectToSpawn;

        [HideInInspector]
        public bool DuringRemove;

        /// <summary>
        /// Frame count of the most recent OnEnable.
        /// </summary>
        [HideInInspector]
        public int ShowedAtFrame;

        [HideInInspector]
        public int RemovedAtFrame;

        /// <summary>
        /// Hold the currently enabled labels, with resource deposit labels also kept in the second
        /// set.
        /// </summary>
        public static HashSet<PCBillboardLabel> AllBillboardLabels = new HashSet<PCBillboardLabel>();
        public static HashSet<PCBillboardLabel> AllResourceDepositBillboards = new HashSet<PCBillboardLabel>();


        /// <summary>
        /// LazyInject resolves the view only on first access to Value.
        /// </summary>
        [Inject(Id = EViewType.BuildingPriority)]
        private LazyInject<IView> BuildingPriorityView;

        [Inject(Id = EViewType.Default)]
        private LazyInject<IView> DefaultView;

        [Inject]
        private PCDefaults Defaults;

        [Inject]
        private IInputManager InputManager;

        #endregion [Serialize]

        /// <summary>
        /// Replaces both sets when a play session starts, so labels from an earlier session are not
        /// still listed.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        private static void ResetStaticFieldsOnGameStart()
        {
            AllBillboardLabels = new HashSet<PCBillboardLabel>();
            AllResourceDepositBillboards = new HashSet<PCBillboardLabel>();
        }

        public string GetCurrentString => CurrentString;

        /// <summary>
        /// Empties the existing sets in place, unlike the startup reset, which allocates new ones.
        /// </summary>
        public static void ClearStatics()
        {
            AllBillboardLabels?.Clear();
            AllResourceDepositBillboards?.Clear();
        }

        /// <summary>
        /// Each read of this property creates a new iterator, which waits one frame and then turns
        /// the collider on unless SafeIsUnityNull reports the game object as gone.
        /// </summary>
        private IEnumerator EnableBoxColliderCoroutine
        {
            get
            {
                yield return null;
                if (!gameObject.SafeIsUnityNull())
                {
                    BoxCollider.enabled = true;
                }



            }
        }

        /// <summary>
        /// Has to run before the label is used. FontRescale multiplies the current font size and
        /// rounds up, so 40 × 1.3 gives 52; calling it again on the same instance compounds the
        /// change.
        /// </summary>
        public void Initialize(PCWorldViewController worldViewController, PCTerrainGridController gridController,
            PCTerrainGridSelectionController gridSelectionController, Transform parent, Vector3 offset,
            Vector3 defaultScale, float contentScaleMultiplier, float FontRescale = 1f, bool isResourceDepositBillboard = false, bool isDepositGroupBillboard = false,
            bool shouldSpawnAdditionalEffect = false)
        {
            ThisTransform = transform;
            // The prefab sprite's pixel width becomes the reference that later icons are scaled
            // against.
            IconSpriteTransform = IconSpriteRenderer.transform;

            if (IconSpriteRenderer.sprite)
            {
                DefaultIconSpriteWidth = IconSpriteRenderer.sprite.rect.width;
            }

            TextTransform = Text.transform;

            WorldViewController = worldViewController;
            GridController = gridController;
            TerrainGridSelectionController = gridSelectionController;

            ParentTransform = parent;

            ContentScaleMultiplier = contentScaleMultiplier;

            DefaultIconScale = IconSpriteTransform.localScale;
            DefaultIconPosition = IconSpriteTransform.localPosition;
            DefaultColor = BackgroundSpriteRenderer.color;

            IsResourceDepositBillboard = isResourceDepositBillboard;

            IsDepositGroupBillboard = isDepositGroupBillboard;

            FitAndFixText = !IsResourceDepositBillboard;

            // Parenting comes before SetOffset because SetOffset writes localPosition, and it
            // needs GridController, which is assigned above.
            ThisTransform.SetParent(ParentTransform);
            SetOffset(offset);
            // SetScales stores its scale without this LegacyWorldRescaler factor.
            DefaultScale = defaultScale * TerrainGridSelectionController.TerrainGridManager.LegacyWorldRescaler;

            DefaultTextScale = TextTransform.localScale;
            Text.fontSize = Mathf.CeilToInt(Text.fontSize * FontRescale);
            DefaultTextPosition = TextTransform.localPosition;

            Renderers.Clear();
            // GetComponentsInChildren without includeInactive collects only renderers on children
            // that are active at this moment.
            Renderers.AddRange(gameObject.GetComponentsInChildren<Renderer>());

            //SubBillboards
            SubBillboards = new PCBillboards();
            // Sub-billboards hang under this label's transform, and RefreshSubBillboards and the
            // warning methods fill them later.
            SubBillboards.Initialize(WorldViewController, transform, 1f);

            // Paired with the unsubscription in OnDestroy, which runs even during reload or quit.
            InputManager.UISubmitButtonDown += OnUISubmitButtonDown;

            enabled = true;

            // Both icons start hidden until a priority or resource check turns them on.
            if (PriorityIcon)
            {
                PriorityIcon.gameObject.SetActive(false);
            }

            if(WarningIcon)
            {
                WarningIcon.gameObject.SetActive(false);
            }

            // The effect is spawned as a child, so it moves, scales and is destroyed with the
            // label.
            if (shouldSpawnAdditionalEffect && AdditionalEffectToSpawn != null)
            {
                Instantiate(AdditionalEffectToSpawn, transform);
            }
        }

        private void Start()
        {
            //to set default icon proper
            ReenableBoxCollider();
        }

        /// <summary>
        /// Group unbinding and sub-billboard disposal are skipped while the game reloads or quits;
        /// the input unsubscription always runs.
        /// </summary>
        private void OnDestroy()
        {
            if (Application.isPlaying && !PCGameController.gameReloadingOrQuitting)
            {
                HideSubBillboardLabel();

                UnbindDepositGroup();

                SubBillboards.Dispose();

                EventDepositGroupBinded = null;
            }

            InputManager.UISubmitButtonDown -= OnUISubmitButtonDown;
        }

        /// <summary>
        /// Registration here and removal in OnDisable keep the static sets equal to the enabled
        /// labels, and both trigger a regroup of clusters and UI groups.
        /// </summary>
        private void OnEnable()
        {
            ShowedAtFrame = Time.frameCount;
            AllBillboardLabels.Add(this);

            if (IsResourceDepositBillboard)
            {
                AllResourceDepositBillboards.Add(this);
            }

            PCBillboardsClusterManager.MarkToRefresh();
            PCUIBillboardsView.MarkToRefreshGroups();

            if (WasFirstLateUpdate)
            {
                // With no arguments this resolves to the private alpha-only overload, not the
                // positioning overload with an optional parameter.
                UpdateVisuals();
            }

            ReenableBoxCollider();
        }

        /// <summary>
        /// Refreshes sub-billboards at once instead of waiting for the dirty flag, so a label shown
        /// between late updates has correct warnings straight away.
        /// </summary>
        public void Show()
        {
            gameObject.TrySetActive(true);
            RefreshSubBillboards();
        }

        public void Hide()
        {
            gameObject.TrySetActive(false);
        }

        /// <summary>
        /// The submit button counts as a click only while the mouse is over this label's collider.
        /// </summary>
        private void OnUISubmitButtonDown()
        {
            if (IsMouseOver)
            {
                EventBillboardClicked?.Invoke();
            }
        }

        /// <summary>
        /// StartCoroutine needs an active object, so inactive labels keep their collider state as
        /// it is.
        /// </summary>
        private void ReenableBoxCollider()
        {
            if (BoxCollider && gameObject.activeInHierarchy)
            {
                BoxCollider.enabled = false;

                StartCoroutine(EnableBoxColliderCoroutine);
            }
        }

        /// <summary>
        /// SetParent keeps the world position, so the local position jumps, and UpdateVisuals then
        /// eases it back toward the offsets.
        /// </summary>
        public void SetNewParent(Transform parent)
        {
            if (ParentTransform != parent)
            {
                ParentTransform = parent;
                ThisTransform.SetParent(ParentTransform);
            }
        }

        /// <summary>
        /// Clamps height to the shallow water level; for example, with a level of 0.5, a y of 0.2
        /// becomes 0.5. All three position fields are set together, so no easing follows.
        /// </summary>
        public void SetOffset(Vector3 offset)
        {
            if (offset.y < GridController.WaterManager.ShallowWaterLevel)
            {
                offset.y = GridController.WaterManager.ShallowWaterLevel;
            }

            ThisTransform.localPosition = PositionOffset = NewPos = offset;
        }

        /// <summary>
        /// Replaces the scales, and the font size compounds on each call in the same way as
        /// Initialize.
        /// </summary>
        public void SetScales(Vector3 defaultScale,
            float contentScaleMultiplier, float fontRescale = 1f)
        {
            DefaultScale = defaultScale;
            ContentScaleMultiplier = contentScaleMultiplier;
            Text.fontSize = Mathf.CeilToInt(Text.fontSize * fontRescale);
        }

        /// <summary>
        /// Leaves EventDepositGroupBinded subscribed.
        /// </summary>
        public void ClearEvents()
        {
            EventBillboardClicked = null;
            EventBillboardHoverChanged = null;
            EventBillboardMoved = null;
        }

        /// <summary>
        /// Clears press and drag state, so a release that arrives after disabling cannot fire a
        /// click; forcing hover off also raises EventBillboardHoverChanged(false) if the label was
        /// hovered.
        /// </summary>
        private void OnDisable()
        {
            WasMouseDown = false;
            DownTile = null;
            PrevDragTile = null;
            WasMouseDragged = false;

            UpdateIsHovered(false);
            IsMouseOver = false;

            AllBillboardLabels.Remove(this);

            if (IsResourceDepositBillboard)
            {
                AllResourceDepositBillboards.Remove(this);
            }

            HideSubBillboardLabel();


            PCBillboardsClusterManager.MarkToRefresh();
            PCUIBillboardsView.MarkToRefreshGroups();

        }

        /// <summary>
        /// Binding the group that is already bound does nothing. Otherwise the old group is unbound
        /// first, so handlers are never attached to two groups at once.
        /// </summary>
        public void BindDepositGroup(PCDepositGroup depositGroup)
        {
            if (DepositGroup != depositGroup)
            {
                UnbindDepositGroup();

                DepositGroup = depositGroup;

                DepositGroup.LogisticPriority.EventPriorityChanged += OnPriorityChangedEvent;
                DepositGroup.EventBuildingAdded += OnEventBuildingAddedInDepositGroup;
                DepositGroup.EventBuildingRemoved += OnEventBuildingRemovedInDepositGroup;

                DepositGroup.EventWorkersCountChanged += EventWorkersCountChangedInDepositGroup;
                DepositGroup.EventCurrentWorkersCountChanged += EventCurrentWorkersCountChangedInDepositGroup;
                DepositGroup.EventHighlightChangedOfSelectedBuildingInDepositGroupRange +=
                    OnHighlightChangedOfSelectedBuildingInDepositGroupRange;

                DepositGroup.StatesManager.StateAdded += OnDepositGroupStateAdded;
                DepositGroup.StatesManager.StateRemoved += OnDepositGroupStateRemoved;

                EventDepositGroupBinded?.Invoke();
            }
        }

        /// <summary>
        /// Detaches the same nine handlers that BindDepositGroup attached; with nothing bound it
        /// does nothing.
        /// </summary>
        public void UnbindDepositGroup()
        {
            if (DepositGroup != null)
            {
                DepositGroup.LogisticPriority.EventPriorityChanged -= OnPriorityChangedEvent;
                DepositGroup.EventBuildingAdded -= OnEventBuildingAddedInDepositGroup;
                DepositGroup.EventBuildingRemoved -= OnEventBuildingRemovedInDepositGroup;
                DepositGroup.EventWorkersCountChanged -= EventWorkersCountChangedInDepositGroup;
                DepositGroup.EventCurrentWorkersCountChanged -= EventCurrentWorkersCountChangedInDepositGroup;
                DepositGroup.EventHighlightChangedOfSelectedBuildingInDepositGroupRange -=
                    OnHighlightChangedOfSelectedBuildingInDepositGroupRange;

                DepositGroup.StatesManager.StateAdded -= OnDepositGroupStateAdded;
                DepositGroup.StatesManager.StateRemoved -= OnDepositGroupStateRemoved;

                DepositGroup = null;
            }
        }

        /// <summary>
        /// Building, worker and slot changes only set the dirty flag; the rebuild happens once in
        /// OnLateUpdate.
        /// </summary>
        private void OnEventBuildingAddedInDepositGroup(IDepositGroup depositGroup, PCBuildingInstance buildingInstance)
        {
            MarkToRefreshSubBillboards();
        }

        private void OnEventBuildingRemovedInDepositGroup(IDepositGroup depositGroup, PCBuildingInstance buildingInstance)
        {
            MarkToRefreshSubBillboards();
        }

        private void EventWorkersCountChangedInDepositGroup(PCDepositGroup depositGroup)
        {
            MarkToRefreshSubBillboards();
        }

        private void EventCurrentWorkersCountChangedInDepositGroup(PCDepositGroup depositGroup)
        {
            MarkToRefreshSubBillboards();
        }

        private void OnHighlightChangedOfSelectedBuildingInDepositGroupRange(bool active)
        {
            UpdateIsHighlighted(active);
        }

        /// <summary>
        /// Sub-billboards are rebuilt only while the priority view is active, but the
        /// very-high-priority icon updates in every view.
        /// </summary>
        public void OnPriorityChangedEvent(PCLogisticPriority priority)
        {
            if (BuildingPriorityView.Value.IsActiveView())
            {
                MarkToRefreshSubBillboards();
            }

            if(PriorityIcon)
            {
                PriorityIcon.gameObject.SetActive(priority.IsVeryHighPriority());
            }
        }

        /// <summary>
        /// Keeps the current sprite and background color and changes only the text.
        /// </summary>
        public void Refresh(string text)
        {
            Refresh(text, IconSpriteRenderer.sprite, DefaultColor);
        }

        /// <summary>
        /// Uses one of two layouts. With empty text, the text object is hidden and the icon moves
        /// to the centered position. Otherwise the text is shown and the icon returns to its
        /// default position. With fromUpdate set, the icon's position and scale are rewritten only
        /// when the text's visibility flips. The icon scale grows as the sprite gets narrower: a
        /// default width of 128 and a 64-pixel icon double the scale.
        /// </summary>
        public void Refresh(string text, Sprite icon, Color color, bool fromUpdate = false)
        {
            if (DefaultColor != color)
            {
                BackgroundSpriteRenderer.color = color;
                DefaultColor = color;
            }

            bool startedChangingState = false;

            if (text.IsNullOrEmpty())
            {
                if (Text.gameObject.activeSelf)
                {
                    startedChangingState = true;
                    Text.gameObject.TrySetActive(false);
                }

                CurrentString = "";

                if (startedChangingState || !fromUpdate)
                {
                    IconSpriteTransform.localPosition = CenteredIconPosition;


                    //only scale when state is changed

                    if (DefaultIconSpriteWidth > 0f && icon)
                    {
                        if(icon.rect.width > 0f)
                        {
                            IconSpriteTransform.localScale = CenteredIconScale * (DefaultIconSpriteWidth / icon.rect.width);
                        }
                        else
                        {
                            IconSpriteTransform.localScale = CenteredIconScale * ContentScaleMultiplier;
                        }
                    }
                    else
                    {
                        IconSpriteTransform.localScale = CenteredIconScale * ContentScaleMultiplier;
                    }
                }
            }
            else
            {
                // A word starts a new line when its length plus the next word's length exceeds 11.
                // "metal refinery north" becomes METAL, then REFINERY on a new line because 8 + 5
                // = 13, then " NORTH" because 5 + 0 fits, giving METAL\nREFINERY NORTH.
                if (FitAndFixText)
                {
                    var words = text.Trim().ToUpper().Split(' ');
                    text = "";
                    for (int i = 0; i < words.Length; i++)
                    {
                        string word = words[i];
                        if (text.Length > 0 && word != "\n")
                        {
                            int allowedCount = 11;
                            if (word.Length + (i + 1 < words.Length ? words[i + 1].Length : 0) > allowedCount)
                            {
                                text += "\n" + word;
                            }
                            else
                            {
                                text += " " + word;
                            }
                        }
                        else
                        {
                            text += word;
                        }
                    }
                }


                // Text.text is written only when the wrapped string differs from the last one
                // shown.
                if (!CurrentString.Equals(text))
                {
                    CurrentString = text;
                    Text.text = text;
                }


                TextTransform.localScale = DefaultTextScale * ContentScaleMultiplier;

                if (!Text.gameObject.activeSelf)
                {
                    startedChangingState = true;
                    Text.gameObject.TrySetActive(true);
                }

                // The text color is forced to white on every call that has text.
                if (Text.color != Color.white)
                {
                    Text.color = Color.white;
                }

                // Across these branches the outcome depends only on the new icon: with no icon the
                // text goes to the centered position, and with an icon it goes to the default
                // position.
                if (IconSpriteRenderer.sprite != null)
                {
                    if (icon == null)
                    {
                        TextTransform.localPosition = CenteredTextPosition;
                    }
                    else
                    {
                        TextTransform.localPosition = DefaultTextPosition;
                    }
                }
                else if (icon != null)
                {
                    TextTransform.localPosition = DefaultTextPosition;
                }
                else if (icon == null)
                {
                    TextTransform.localPosition = CenteredTextPosition;
                }

                // Same rule as the empty-text branch: icon layout is recomputed only on a
                // visibility change or a call not made from an update.
                if (startedChangingState || !fromUpdate)
                {
                    IconSpriteTransform.localPosition = DefaultIconPosition;

                    //only scale when state is changed
                    if (DefaultIconSpriteWidth > 0f && icon)
                    {
                        if (icon.rect.width > 0f)
                        {
                            IconSpriteTransform.localScale = DefaultIconScale * (DefaultIconSpriteWidth / icon.rect.width);
                        }
                        else
                        {
                            IconSpriteTransform.localScale = DefaultIconScale * ContentScaleMultiplier;
                        }
                    }
                    else
                    {
                        IconSpriteTransform.localScale = DefaultIconScale * ContentScaleMultiplier;
                    }
                }
            }

            if (IconSpriteRenderer.sprite = icon)
            {
                IconSpriteRenderer.sprite = icon;
            }
        }

        /// <summary>
        /// Acts only for deposit group labels bound to a live group while the priority view or the
        /// default view is active; anything else hides all sub-billboards. The priority view takes
        /// precedence when both are active.
        /// </summary>
        public void RefreshSubBillboards()
        {
            bool showPriorityReason = BuildingPriorityView.Value.IsActiveView();
            bool showMainView = DefaultView.Value.IsActiveView();

            if (IsDepositGroupBillboard && (showPriorityReason || showMainView) && DepositGroup != null &&
                !DepositGroup.WasDisposed())
            {
                var depositGroup = DepositGroup;

                float badAlpha = .4f;

                var priority = depositGroup.LogisticPriority;

                //Priority refresh
                if(PriorityIcon)
                {
                    PriorityIcon.SetActive(priority && priority.IsVeryHighPriority());
                }

                if (showPriorityReason && priority != null)
                {
                    var level = priority.GetPriority();

                    var bgColor = Defaults.CommonVisualDefinition.GetPositivityColor(true);
                    // Level 2 gets no icon, and since the text is also empty, SetSubBillboardLabel
                    // then hides the root sub-billboard.
                    var icon = level == 2 ? null : Defaults.PriorityVisualDefinition.GetDefinition(level).GetIcon();

                    SetSubBillboardLabel("", icon, bgColor, badAlpha);
                }
                else if(showMainView)
                {
                    RefreshAllWarningDepositGroupStatesBillboards(depositGroup.StatesManager.CurrentStates);
                }
                else
                {
                    HideSubBillboardLabel();
                }
            }
            else
            {
                HideSubBillboardLabel();
            }


        }

        /// <summary>
        /// The flag is consumed at the end of the next OnLateUpdate.
        /// </summary>
        public void MarkToRefreshSubBillboards()
        {
            DoRefreshSubBillboards = true;
        }

        #region Warnings

        /// <summary>
        /// Adding a state refreshes only that state's warning; removing a state drops its warning
        /// directly.
        /// </summary>
        public void OnDepositGroupStateAdded(PCStructureStatesManager statesManager, StructureState stateAdded)
        {
            RefreshWarningDepositGroupStateBillboard(stateAdded);
        }

        public void OnDepositGroupStateRemoved(PCStructureStatesManager statesManager, StructureState stateRemoved)
        {
            SubBillboards.RemoveWarningStructureStateBillboard(stateRemoved);
        }

        /// <summary>
        /// Null or empty leaves existing warnings untouched. When Unlinked is present, only that
        /// warning is refreshed and the other states are skipped.
        /// </summary>
        public void RefreshAllWarningDepositGroupStatesBillboards(IReadOnlyCollection<StructureState> allStates)
        {
            if (allStates.IsNullOrEmpty())
            {
                return;
            }

            if (allStates.Contains(StructureState.Unlinked))
            {
                RefreshWarningDepositGroupStateBillboard(StructureState.Unlinked);
                return;
            }

            foreach (var state in allStates)
            {
                RefreshWarningDepositGroupStateBillboard(state);
            }
        }

        /// <summary>
        /// Outside the default view, or without a live group, the warning for this state is removed
        /// rather than refreshed.
        /// </summary>
        public void RefreshWarningDepositGroupStateBillboard(StructureState stateType)
        {
            if (DefaultView.Value.IsActiveView() && DepositGroup && !DepositGroup.WasDisposed())
            {
                SubBillboards.RefreshWarningStructureStateBillboard(stateType, DepositGroup);
            }
            else
            {
                SubBillboards.RemoveWarningStructureStateBillboard(stateType);
            }
        }

        /// <summary>
        /// Returns a second line with workers out of slots, for example "\n3/5". It returns empty
        /// when the label is not for a deposit group, no group is bound or the group has zero
        /// slots.
        /// </summary>
        public string GetWorkforceLabel()
        {
            if (IsDepositGroupBillboard && DepositGroup != null)
            {
                var totalSlotsCount = DepositGroup.TotalSlotsCount;

                if (totalSlotsCount > 0)
                {
                    return$"\n{DepositGroup.CurrentWorkersCount}/{totalSlotsCount}";
                }
            }

            return string.Empty;
        }
        #endregion Warnings

        /// <summary>
        /// With no icon, text or bottom text, the root sub-billboard is hidden instead of being
        /// shown empty.
        /// </summary>
        public void SetSubBillboardLabel(string text, Sprite icon, Color color,
            float overrideAlpha = 1f, string bottomText = "")
        {
            if (icon == null && bottomText.IsNullOrEmpty() &&
                text.IsNullOrEmpty())
            {
                SubBillboards.HideRoot();
                return;
            }

            SubBillboards.AddOrRefreshBillboard(EBillboardType.Root, text, icon, color, overrideAlpha, false, false, false, null, bottomText);
        }

        public void HideSubBillboardLabel()
        {
            SubBillboards.HideAll();
        }

        /// <summary>
        /// Visuals update before the first late update, or while the icon is seen by any camera,
        /// and only when its renderer is enabled. A hidden or culled label is forced out of hover.
        /// </summary>
        public void OnLateUpdate()
        {
            if (!WasFirstLateUpdate || IconSpriteRenderer.isVisible)
            {
                if (IconSpriteRenderer.enabled)
                {
                    UpdateVisuals(true);



                    // A drag in progress keeps the label hovered even after the pointer leaves the
                    // collider.
                    UpdateIsHovered((IsMouseOver || WasMouseDragged) && TerrainGridSelectionController.CanInteractWithBillboards);
                }
                else
                {
                    UpdateIsHovered(false);
                }
            }
            else
            {
                UpdateIsHovered(false);
            }


            // A collider on a separate object is placed halfway between the label and the camera
            // at half scale, and it is written only when that midpoint has changed.
            if (BoxCollider && BoxCollider.gameObject != gameObject)
            {
                var cameraPos = GridController.Get_Main_RTS_Camera.transform.position;
                if (!Vector3.Lerp(transform.position, cameraPos, .5f)
                    .IsAlmostEqual(BoxCollider.gameObject.transform.position))
                {
                    var colliderTransform = BoxCollider.gameObject.transform;
                    colliderTransform.position = Vector3.Lerp(transform.position,
                        cameraPos, .5f);

                    colliderTransform.localScale = Vector3.one * .5f;

                    //for ech frame moving object Rigidbody logic
                    if (MyRigidbody)
                    {
                        // The Rigidbody interpolates while time is paused and not at all at normal
                        // time scale.
                        if (Time.timeScale == 0f)
                        {
                            if (MyRigidbody.interpolation != RigidbodyInterpolation.Interpolate)
                            {
                                MyRigidbody.interpolation = RigidbodyInterpolation.Interpolate;
                            }
                        }
                        else if (MyRigidbody.interpolation != RigidbodyInterpolation.None)
                        {
                            MyRigidbody.interpolation = RigidbodyInterpolation.None;
                        }
                    }
                }
            }
            
            // La variable 'alreadyActivated' se utiliza para asegurarse de que el warning solo se activa una vez
            bool alreadyActivated = false;

            // Verificar que DepositGroup no sea nulo antes de acceder a sus propiedades
            if (DepositGroup != null)
            {
                // Iterar a través de cada recurso en DepositGroup
                foreach (var item in DepositGroup.Resources)
                {
                    // Verificar si el valor del recurso alcanza o supera su límite
                    if (item.Resource.GetResourceValue() >= item.Resource.ResourceLimit)
                    {
                        // Over the whole loop, the warning icon ends up active exactly when at
                        // least one resource has reached its limit; with no resources the icon
                        // stays as it was.
                        alreadyActivated = true;
                        WarningIcon.gameObject.SetActive(true);
                    }
                    else if (item.Resource.GetResourceValue() < item.Resource.ResourceLimit && !alreadyActivated)
                    {
                        WarningIcon.gameObject.SetActive(false);
                        alreadyActivated = false;
                    }
                }
            }


            // Runs after the per-frame checks, so any number of group events since the last frame
            // causes a single rebuild.
            if (DoRefreshSubBillboards)
            {
                DoRefreshSubBillboards = false;
                RefreshSubBillboards();
            }

            WasFirstLateUpdate = true;
        }

        /// <summary>
        /// Eases position, turns the label to the camera and scales it with distance. Scale is
        /// DefaultScale × Lerp(1, distance × 0.01, influence); at distance 300 with an influence of
        /// 0.5 this is Lerp(1, 3, 0.5) = 2, and an influence of 0 keeps the size constant.
        /// </summary>
        public void UpdateVisuals(bool byLateUpdate = false)
        {
            // Get stats
            var bbStats = TerrainGridSelectionController.BillboardDefaults;

            // Get pos to use
            NewPos = PositionOffset + AdditionalOffset;

            // Get current pos
            var currentPos = ThisTransform.localPosition;

            // The target has to differ for three calls before easing starts (2 → 1 → 0 → move),
            // after which the label moves every call until it arrives. Each step covers
            // unscaledDeltaTime × 4 of the remaining gap, about 6.7% per frame at 60 fps, even
            // while paused.
            if (NewPos.IsAlmostEqual(currentPos))
            {
                TicksToSetNewPos = 2;
            }
            else if (TicksToSetNewPos-- <= 0)
            {
                ThisTransform.localPosition = currentPos = Vector3.Lerp(currentPos, NewPos,
                    Time.unscaledDeltaTime * 4f);
            }

            // OnlyYAsix keeps only the camera's yaw, so the label stays upright.
            if (OnlyYAsix)
            {
                ThisTransform.rotation = Quaternion.Euler(0f, GridController.Get_Main_RTS_Camera.LastRotation.eulerAngles.y, 0f);
            }
            else
            {
                ThisTransform.rotation = GridController.Get_Main_RTS_Camera.LastRotation;
            }

            var distanceFromCameraPos = ( GridController.Get_Main_RTS_Camera.LastPosition - ThisTransform.position ).magnitude;

            var scaleCorrection = Mathf.Lerp(1f, 1f * distanceFromCameraPos * .01f, bbStats.IncreaseDepositGroupFlagScaleByDistanceToCameraInfluence);

            var newScale = DefaultScale * scaleCorrection;

            ThisTransform.localScale = newScale;

            // Uses scaled deltaTime, so the icon stops spinning while the game is paused.
            if (IconRotationSpeed != 0f && byLateUpdate)
            {
                IconSpriteTransform.Rotate(0f, 0f, IconRotationSpeed * Time.deltaTime);
            }


        }


        /// <summary>
        /// Disabling the component first triggers OnDisable and its unregistering. The 0.3 s shrink
        /// ignores time scale. A given callback replaces Destroy, so the object then survives
        /// unless the callback removes it.
        /// </summary>
        public void AnimatedDestroy(Action onDestroyAction)
        {
            enabled = false;
            LeanTween.scale(gameObject, Vector3.zero, 0.3f).setEase(LeanTweenType.easeInBack).setOnComplete(() =>
            {
                if (gameObject != null)
                {
                    if(onDestroyAction!=null)
                    {
                        onDestroyAction();
                    }
                    else
                    {
                        Destroy(gameObject);
                    }
                }
            }).setIgnoreTimeScale(true);
        }

        /// <summary>
        /// The parameterless UpdateVisuals called here only sets the background alpha.
        /// </summary>
        private void UpdateIsHovered(bool value)
        {
            if (Hovered != value)
            {
                Hovered = value;
                EventBillboardHoverChanged?.Invoke(Hovered);
                UpdateVisuals();
            }
        }

        private void UpdateIsHighlighted(bool value)
        {
            if (Highlighted != value)
            {
                Highlighted = value;
                UpdateVisuals();
            }
        }

        /// <summary>
        /// The background uses HoveredAlpha while the label is highlighted or hovered, and full
        /// alpha otherwise.
        /// </summary>
        private void UpdateVisuals()
        {
            BackgroundSpriteRenderer.SetAlpha(Highlighted || Hovered ? HoveredAlpha : 1f);
        }

        #region [UNITY CALLBACKS]

        /// <summary>
        /// Unity sends these mouse messages through this object's collider; they only set the flag
        /// that OnLateUpdate and the submit handler read.
        /// </summary>
        public void OnMouseEnter()
        {
            IsMouseOver = true;
        }

        public void OnMouseExit()
        {
            IsMouseOver = false;
        }

        /// <summary>
        /// Presses over UI are ignored, so WasMouseDown stays false and no click or drag follows.
        /// </summary>
        public void OnMouseDown()
        {
            if (InputManager.IsPointerOverGameObject)
            {
                return;
            }

            WasMouseDown = true;

            DownTile = TerrainGridSelectionController.TargetTile;
        }

        /// <summary>
        /// A click needs the press to have started here and the pointer to still be over the label
        /// while it is hovered. With a delay of 0.3, clicks at 10.0 and 10.2 give a click event and
        /// then a camera focus with no second event. An early return over UI leaves the press and
        /// drag state set.
        /// </summary>
        public void OnMouseUp()
        {
            if (InputManager.IsPointerOverGameObject)
            {
                return;
            }

            if (WasMouseDown && IsMouseOver && Hovered)
            {
                if (Time.unscaledTime - LastClickTimestamp <= TerrainGridSelectionController.DoubleClickDelay)
                {
                    TerrainGridSelectionController.Get_Main_RTS_Camera.SetTarget(ThisTransform);
                    LastClickTimestamp = 0f;
                }
                else
                {
                    EventBillboardClicked?.Invoke();
                    LastClickTimestamp = Time.unscaledTime;
                }
            }

            WasMouseDragged = false;
            WasMouseDown = false;

            DownTile = null;
            PrevDragTile = null;
        }

        /// <summary>
        /// Needs a press that started on this label and a valid target tile. The move event fires
        /// once, when the tile first differs from DownTile, and later drag frames do nothing
        /// because WasMouseDragged is already set.
        /// </summary>
        public void OnMouseDrag()
        {
            if (WasMouseDown)
            {
                if (TerrainGridSelectionController.TargetTile == null)
                {
                    return;
                }
            }
            else
            {
                return;
            }

            if (!WasMouseDragged && DownTile == TerrainGridSelectionController.TargetTile)
            {
                return;
            }

            if (!WasMouseDragged)
            {
                PrevDragTile = TerrainGridSelectionController.TargetTile;

                if (!WasMouseDragged)
                {
                    WasMouseDragged = true;
                }

                EventBillboardMoved?.Invoke();
            }
        }

        #endregion [UNITY CALLBACKS]

        public int GetWidth()
        {
            return 1;
        }

        public int GetLength()
        {
            return 1;
        }

        /// <summary>
        /// BannerHeight stays at its initial 10.
        /// </summary>
        public float GetHeight()
        {
            return BannerHeight;
        }


        /// <summary>
        /// Instantiating through the DiContainer fills the [Inject] fields; Initialize still has to
        /// be called on the result.
        /// </summary>
        public class Factory : PlaceholderFactory<PCBillboardLabel, Transform, PCBillboardLabel>
        {
            private readonly DiContainer container;

            public Factory(DiContainer container)
            {
                this.container = container;
            }

            public override PCBillboardLabel Create(PCBillboardLabel prefab, Transform parent)
            {
                return container.InstantiatePrefab(prefab.gameObject, parent).GetComponent<PCBillboardLabel>();
            }
        }
    }
}
