/*
 * Positions, scales and shows a screen-space canvas that holds one root billboard plus lists of
 * information and feedback billboards over a followed world object. Data arrives through
 * AddOrRefreshBillboard, which resets the follow target and offsets from that data, then refreshes
 * the root or finds, reuses or creates an entry in the matching list. OnLateUpdate projects the
 * pivot into canvas units, sorts and scales by camera distance, runs each billboard's late update,
 * then rearranges the sub-roots, the mini warning icon and the edge pointer.
 * FixVisibilityAfterUpdate then enables or disables the canvas, and view sizes and margins are
 * read from the injected billboards view.
 */
namespace PC.UI
{
    using System;
    using System.Linq;
    using PC.TerrainGrid;
    using PC.WorldView;
    using Sirenix.OdinInspector;
    using Sirenix.Utilities;
    using UnityEngine;
    using UnityEngine.UI;
    using Zenject;

    /// <summary>
    /// Awake reads both required components from this object, so the attribute keeps MyCanvas and
    /// MyGraphicRaycaster from being missing.
    /// </summary>
    [RequireComponent(typeof(Canvas), typeof(GraphicRaycaster))]
    public class PCUIBillboardHandler : SerializedMonoBehaviour
    {
        /// <summary>
        /// Selected root billboards are pinned to the screen edge when their pivot leaves the view,
        /// while unselected ones are simply hidden there.
        /// </summary>
        private bool FixToEdges
        {
            get { return this.RootBillboard.BillboardData != null && this.RootBillboard.BillboardData.Selected; }
        }
        
        [Inject]
        public LazyInject<PCUIBillboardsView> UIBillboardsView;
        [Inject] private LazyInject<PCTerrainGridManager> TerrainGridManager;
        [Inject] public PCBillboardDefaultsAsset BillboardDefaults;
        [Inject] protected VM.GenericMonoFactory Factory;
        [Inject] private IUIController UIController;
        [Inject(Id = EViewType.Default)] public LazyInject<IView> DefaultView;

        /// <summary>
        /// Filled in Awake, so Initialize and every positioning call must run after Awake.
        /// </summary>
        [NonSerialized] public RectTransform ThisTransform;
        [NonSerialized] public Canvas MyCanvas;
        [NonSerialized] public GraphicRaycaster MyGraphicRaycaster;
        [SerializeField] public CanvasGroup FixToEdgePointerCanvasGroup;
        [SerializeField] public RectTransform FixToEdgePointerArea;
        [SerializeField] public RectTransform FixToEdgePointerHolder;
        [SerializeField] public Image FixToEdgePointerIcon;
        [SerializeField] private int InformationBillboardsLayoutPadding = 4;
        private float DefaultFixToEdgePointerOffset;

        [SerializeField] public PCUIRootBillboard RootBillboard;

        [SerializeField] public Image InformationsBackground;
        [SerializeField] public PCUIInformationBillboard InformationBillboardArchetype;
        [SerializeField] public RectTransform InformationBillboardsRoot;
        [SerializeField] public Image InformationBillboardsWarningIcon;
        [SerializeField] public Image MiniWarningBillboardsIcon;
        [SerializeField] public HorizontalLayoutGroup InformationBillboardsLayout;
        /// <summary>
        /// Entries are never removed from this list or the feedback list; released entries keep
        /// their slot and GetOrAddBillboard reuses them.
        /// </summary>
        [NonSerialized] public System.Collections.Generic.List<PCUIBillboard> InformationBillboards = new System.Collections.Generic.List<PCUIBillboard>();

        [SerializeField] public PCUIFeedbackBillboard FeedbackBillboardArchetype;
        [SerializeField] public RectTransform FeedbackBillboardsRoot;
        [NonSerialized] public System.Collections.Generic.List<PCUIBillboard> FeedbackBillboards = new System.Collections.Generic.List<PCUIBillboard>();

        [NonSerialized] public UnityEngine.Transform TransformToFollow;
        [NonSerialized] public IVisibleObjectInstance VisibleObjectInstanceToFollow;
        /// <summary>
        /// A followed visible object supplies its own height, and otherwise the vertical offset
        /// from the last applied billboard data is used.
        /// </summary>
        private float AdditionalPositionOffsetVertical
        {
            get { return this.VisibleObjectInstanceToFollow == null ? this.AlternativePositionOffsetVertical : this.VisibleObjectInstanceToFollow.GetHeight(); }
        }

        /// <summary>
        /// Both alternative offsets are overwritten by every AddOrRefreshBillboard call, so the
        /// last data applied sets them for the whole handler.
        /// </summary>
        private float AlternativePositionOffsetVertical;
        private float AdditionalPositionOffsetHorizontal;
        [NonSerialized] public float DefaultScale;
        private float DefaultInformationsRootOffset;
        private float DefaultFeedbacksRootOffset;

        /// <summary>
        /// The world point the canvas is placed at, taken from PivotPosToOverride when that is
        /// non-zero and otherwise from the offset follow position.
        /// </summary>
        private Vector3 LastPivotPos = Vector3.zero;
        private Vector3 LastPivotPosFromTransform = Vector3.zero;
        /// <summary>
        /// A non-zero value replaces the followed transform's position; Clear resets it to zero,
        /// which switches back to following the transform.
        /// </summary>
        public Vector3 PivotPosToOverride = Vector3.zero;
        /// <summary>
        /// Canvas-unit position built each refresh, measured from the bottom-left of the view
        /// before the edge fixes are applied.
        /// </summary>
        private Vector2 NewPosInView = Vector3.zero;
        /// <summary>
        /// Recomputed in FixScaleByDistanceToCamera as half the scaled width plus the view's edge
        /// margin; 50 applies only until the first scale update.
        /// </summary>
        private float InViewMargin = 50f;
        private float DistanceToCamera;
        private Vector3 CameraForward;
        public bool WasChangesAfterUpdate;
        /// <summary>
        /// Set when the follow target changes or when the transform or camera moved, and it gates
        /// the position, scale and layout passes in OnLateUpdate.
        /// </summary>
        public bool DoRefreshPosAndScale;

        /// <summary>
        /// Written only by the behind-camera and edge checks, and read by ShouldBeVisibleInView.
        /// </summary>
        private bool IsVisibleInCanvasView;
        private bool DoMyGraphicRaycasterUpdate;
        public bool HiddenByGroup;

        /// <summary>
        /// Raised whenever root or information data changes, and consumed once in
        /// FixBillboardsPosAfterUpdate to re-evaluate whether the root icon gives way to info
        /// billboards.
        /// </summary>
        private bool AdjustInfoBillboardPositionDependingOnRootBillboardIconState;
        private bool RootBillboardIconHidden;
        private bool RootWasActive;

        /// <summary>
        /// Width and height come from the billboards view's last canvas scaler size, the same units
        /// the pivot is converted into after dividing by ViewScaleFactor.
        /// </summary>
        private float ViewWidth
        {
            get { return this.UIBillboardsView.Value.LastUICanvasScalerSize.x; }
        }

        private float ViewHeight
        {
            get { return this.UIBillboardsView.Value.LastUICanvasScalerSize.y; }
        }

        private float ViewHalfWidth
        {
            get { return this.UIBillboardsView.Value.LastUICanvasScalerHalfSize.x; }
        }

        private float ViewHalfHeight
        {
            get { return this.UIBillboardsView.Value.LastUICanvasScalerHalfSize.y; }
        }

        private float ViewScaleFactor
        {
            get { return this.UIBillboardsView.Value.LastUICanvasScaleFactor; }
        }

        private float FixToViewEdgeMargin
        {
            get { return this.UIBillboardsView.Value.FixToViewEdgeMargin; }
        }

        public bool IsFromDeposit
        {
            get { return this.RootBillboard.BillboardData is PCRootBillboardData billboardData && billboardData.IsFromDeposit; }
        }

        /// <summary>
        /// Structures count only when they carry a production cycle, and labels only when flagged
        /// as deposit group billboards; anything else, or nothing followed, gives false.
        /// </summary>
        public bool HasProductionCycle()
        {
            if (this.VisibleObjectInstanceToFollow != null)
            {
                if (this.VisibleObjectInstanceToFollow is PCWorldViewStructure structure)
                    return structure.ProductionCycle != null;

                if (this.VisibleObjectInstanceToFollow is PCBillboardLabel staticData)
                    return staticData.IsDepositGroupBillboard;
            }

            return false;
        }

        /// <summary>
        /// Labels and every other followed type yield null, so only a followed structure can return
        /// a cycle.
        /// </summary>
        public PC.PCProductionCycle GetVisibleProductionCycle()
        {
            if (this.VisibleObjectInstanceToFollow != null)
            {
                if (this.VisibleObjectInstanceToFollow is PCWorldViewStructure structure)
                    return structure.ProductionCycle;

                if (this.VisibleObjectInstanceToFollow is PCBillboardLabel staticData)
                    return null;
            }

            return null;
        }

        /// <summary>
        /// True only for a structure that is derelict or not a resource deposit building, whose
        /// content provides a logistic priority that reports very high.
        /// </summary>
        public bool HasVisibleVeryHighPriority()
        {
            if (this.VisibleObjectInstanceToFollow is PCWorldViewStructure structure
                && (structure.IsDerelict || !structure.Structure.IsResourceDepositBuilding())
                && structure.Structure.GetStructureContent() is PC.Logistics.IPCLogisticPriorityProvider priorityProvider)
                return priorityProvider.LogisticPriority.IsVeryHighPriority(false);

            return false;
        }

        /// <summary>
        /// Null when nothing is followed, when the followed object is not a structure, or when the
        /// structure has no underlying Structure.
        /// </summary>
        public PCStructureContent GetStructureContent()
        {
            if (this.VisibleObjectInstanceToFollow != null)
            {
                if (this.VisibleObjectInstanceToFollow is PCWorldViewStructure structure)
                    return structure.Structure?.GetStructureContent();
            }

            return null;
        }

        public Vector3 GetLastPivotPosFromTransform()
        {
            return this.LastPivotPosFromTransform;
        }

        public void MarkToUpdateGraphicRaycaster()
        {
            this.DoMyGraphicRaycasterUpdate = true;
        }

        /// <summary>
        /// Must run after Awake, because it reads ThisTransform; the scale and anchored offsets
        /// captured here are the baselines used for all later distance scaling and layout offsets.
        /// </summary>
        public void Initialize()
        {
            this.DefaultScale = this.ThisTransform.localScale.x;

            // All sub-roots start hidden and are switched on later by FixBillboardsPosAfterUpdate
            // once visible data exists.
            this.RootBillboard.gameObject.TrySetActive(false);
            this.InformationBillboardsRoot.gameObject.TrySetActive(false);
            this.MiniWarningBillboardsIcon.gameObject.TrySetActive(false);
            this.FeedbackBillboardsRoot.gameObject.TrySetActive(false);

            // An archetype sitting under its own root would otherwise show as an empty live
            // billboard, so it is hidden only in that case.
            if (this.InformationBillboardArchetype.transform.parent == this.InformationBillboardsRoot)
                this.InformationBillboardArchetype.gameObject.TrySetActive(false);

            if (this.FeedbackBillboardArchetype.transform.parent == this.FeedbackBillboardsRoot)
                this.FeedbackBillboardArchetype.gameObject.TrySetActive(false);

            this.DefaultFixToEdgePointerOffset = this.InformationBillboardsRoot.offsetMax.y;

            // These resting heights are reused by the layout pass: information sits at its default
            // height above an active root, and feedback uses the difference of the two.
            this.DefaultInformationsRootOffset = this.InformationBillboardsRoot.anchoredPosition.y;
            this.DefaultFeedbacksRootOffset = this.FeedbackBillboardsRoot.anchoredPosition.y;

            // Called last, once the handler's own sub-roots and baselines are set.
            this.RootBillboard.Initialize();
        }

        void Awake()
        {
            this.ThisTransform = this.transform as RectTransform;
            this.MyCanvas = this.GetComponent<Canvas>();
            this.MyGraphicRaycaster = this.GetComponent<GraphicRaycaster>();
        }

        /// <summary>
        /// Enabling or disabling the component changes group membership, so the shared view is told
        /// to rebuild its groups.
        /// </summary>
        void OnEnable()
        {
            PCUIBillboardsView.MarkToRefreshGroups();
        }

        void OnDisable()
        {
            PCUIBillboardsView.MarkToRefreshGroups();
        }

        /// <summary>
        /// A handler with no live follow target can always be released; with a target, it is
        /// releasable only when neither the root nor any list entry still reports live data.
        /// </summary>
        public bool CanBeReleased()
        {
            if (!this.TransformToFollow.SafeIsUnityNull())
            {
                if (!this.RootBillboard.DataIsAlive && !this.InformationBillboards.Find(b => b.DataIsAlive) && !this.FeedbackBillboards.Find(b => b.DataIsAlive))
                {
                    return true;
                }

                return false;
            }

            return true;
        }

        /// <summary>
        /// Needs a live follow target and at least one billboard whose data is visible, root or
        /// list entry.
        /// </summary>
        public bool CanUpdate()
        {
            if (!this.TransformToFollow.SafeIsUnityNull())
            {
                if (!this.RootBillboard.DataIsVisible && !this.InformationBillboards.Find(b => b.DataIsVisible) && !this.FeedbackBillboards.Find(b => b.DataIsVisible))
                {
                    return false;
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Same test as CanUpdate, but also requires the last projection to have landed in the view
        /// and the handler not to be hidden by its group.
        /// </summary>
        public bool ShouldBeVisibleInView()
        {
            if (this.IsVisibleInCanvasView && !this.HiddenByGroup && !this.TransformToFollow.SafeIsUnityNull())
            {
                if (!this.RootBillboard.DataIsVisible && !this.InformationBillboards.Find(b => b.DataIsVisible) && !this.FeedbackBillboards.Find(b => b.DataIsVisible))
                {
                    return false;
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Matches by reference against the slot for the data's type, so an equal but distinct data
        /// object is not found here.
        /// </summary>
        public bool HasData(PCBillboardData data)
        {
            if (data == null) return false;

            switch (data.BillboardType)
            {
                case EBillboardType.Root:

                    return this.RootBillboard.BillboardData == data;

                case EBillboardType.Information:

                    return this.InformationBillboards.Exists(b => b.BillboardData == data);

                case EBillboardType.Feedback:

                    return this.FeedbackBillboards.Exists(b => b.BillboardData == data);
            }

            return false;
        }

        /// <summary>
        /// Lists keep their entries after clearing, ready for reuse; the hover handler on the root
        /// is dropped so a reused handler does not call back into its previous owner.
        /// </summary>
        public void Clear()
        {
            this.SetTransformToFollow(null);
            this.HiddenByGroup = false;

            this.RootBillboard.EventBillboardHoverChanged = null;
            this.PivotPosToOverride = Vector3.zero;
            this.WasChangesAfterUpdate = false;

            this.RootBillboard.Clear();

            foreach (var billboard in this.InformationBillboards)
            {
                billboard.Clear();
            }

            foreach (var billboard in this.FeedbackBillboards)
            {
                billboard.Clear();
            }
        }
        
        /// <summary>
        /// Only a real change of target forces a position refresh, but the visible object is looked
        /// up again on every call, including a repeat of the same target.
        /// </summary>
        private void SetTransformToFollow(Transform transformToFollow)
        {
            if (this.TransformToFollow != transformToFollow)
            {
                this.DoRefreshPosAndScale = true;
                this.TransformToFollow = transformToFollow;
            }
            
            // Set to null when the target is gone, which makes AdditionalPositionOffsetVertical
            // fall back to the data-provided offset.
            if (!this.TransformToFollow.SafeIsUnityNull()) this.VisibleObjectInstanceToFollow = this.TransformToFollow.GetComponent<IVisibleObjectInstance>();
            else this.VisibleObjectInstanceToFollow = null;
        }

        /// <summary>
        /// The canvas is enabled only when it is off and the UI is not globally hidden, so OnShown
        /// fires once per transition rather than every call.
        /// </summary>
        public void ShowHandler()
        {
            if (!this.MyCanvas.enabled && !this.UIController.IsUiHidden)
            {
                this.MyCanvas.enabled = true;

                PCUIBillboardsView.MarkToRefreshGroups();
                this.RootBillboard.OnShown();
                foreach (var billboard in this.InformationBillboards)
                {
                    billboard.OnShown();
                }

                foreach (var billboard in this.FeedbackBillboards)
                {
                    billboard.OnShown();
                }
            }

            // Changes flagged since the last update are applied right away, so a newly shown
            // canvas does not keep a stale layout for a frame.
            if (this.WasChangesAfterUpdate)
                this.OnLateUpdate();
        }

        public void HideHandler()
        {
            // When the UI is globally hidden this branch runs even if the canvas is already off,
            // so OnHidden can be sent again.
            if (this.MyCanvas.enabled || this.UIController.IsUiHidden)
            {
                this.MyCanvas.enabled = false;

                // Parks the canvas at (-ViewHalfWidth, -ViewHalfHeight), the same spot the
                // behind-camera branch uses for unpinned billboards.
                this.NewPosInView.x = -this.ViewHalfWidth;
                this.NewPosInView.y = -this.ViewHalfHeight;
                this.ThisTransform.anchoredPosition = this.NewPosInView;

                PCUIBillboardsView.MarkToRefreshGroups();
                this.RootBillboard.OnHidden();
                foreach (var billboard in this.InformationBillboards)
                {
                    billboard.OnHidden();
                }

                foreach (var billboard in this.FeedbackBillboards)
                {
                    billboard.OnHidden();
                }
            }
        }

        /// <summary>
        /// Every call rebinds the follow target and both offsets before dispatch, even for a type
        /// that falls through to null.
        /// </summary>
        public PCUIBillboard AddOrRefreshBillboard(PCBillboardData data)
        {
            if (data == null) return null;

            this.SetTransformToFollow(data.TransformToFollow);
            this.AdditionalPositionOffsetHorizontal = data.AdditionalHorizontalOffset;
            this.AlternativePositionOffsetVertical = data.AdditionalVerticalOffset;

            switch (data.BillboardType)
            {
                default:
                    return null;

                case EBillboardType.Root:
                    return this.RefreshRootBillboard(data as PCRootBillboardData);

                case EBillboardType.Information:
                    return this.AddOrRefreshInformationBillboard(data as PCInformationBillboardData);

                case EBillboardType.Feedback:
                    return this.AddOrRefreshFeedbackBillboard(data as PCFeedbackBillboardData);
            }
        }

        public PCUIRootBillboard RefreshRootBillboard(PCRootBillboardData data)
        {
            if (data == null) return null;

            this.RootBillboard.Setup(data);
            this.RootBillboard.Show();

            // Root icon state affects where information billboards sit, so the layout pass must
            // re-check it.
            this.AdjustInfoBillboardPositionDependingOnRootBillboardIconState = true;

            return this.RootBillboard;
        }

        public PCUIInformationBillboard AddOrRefreshInformationBillboard(PCInformationBillboardData data)
        {
            // The type check guards against data whose declared type disagrees with its class.
            if (data == null || data.BillboardType != EBillboardType.Information) return null;

            PCUIInformationBillboard infoBillboard = this.GetOrAddBillboard(data) as PCUIInformationBillboard;

            if (infoBillboard != null)
            {
                infoBillboard.Setup(data);
                infoBillboard.Show();

                // Padding depends on how many information entries are live, so it is recomputed
                // after each add or refresh.
                this.AdjustInformationBillboardsLayoutPaddings();

                this.AdjustInfoBillboardPositionDependingOnRootBillboardIconState = true;
            }

            return infoBillboard;
        }

        public PCUIFeedbackBillboard AddOrRefreshFeedbackBillboard(PCFeedbackBillboardData data)
        {
            if (data == null || data.BillboardType != EBillboardType.Feedback) return null;

            PCUIFeedbackBillboard feedbackBillboard = this.GetOrAddBillboard(data) as PCUIFeedbackBillboard;

            if (feedbackBillboard != null)
            {
                feedbackBillboard.Setup(data);
                feedbackBillboard.Show();
            }

            return feedbackBillboard;
        }

        /// <summary>
        /// Looks for the entry already bound to this data, then for a free slot whose data is null
        /// or disposed, and only then creates a new entry under the matching root through the
        /// factory and calls Initialize on it.
        /// </summary>
        private PCUIBillboard GetOrAddBillboard(PCBillboardData data)
        {
            if (data == null || data.BillboardType == EBillboardType.Root) return null;

            // Root data is rejected above, so here the type is information or feedback; any other
            // type searches the feedback list.
            PCUIBillboard billboard = (data.BillboardType == EBillboardType.Information ? this.InformationBillboards : this.FeedbackBillboards).Find(b => b.BillboardData == data);

            if (billboard == null)
                billboard = (data.BillboardType == EBillboardType.Information ? this.InformationBillboards : this.FeedbackBillboards).Find(b => b.BillboardData == null || b.BillboardData.Disposed);

            if (billboard == null)
            {
                if (data.BillboardType == EBillboardType.Information)
                {
                    billboard = this.Factory.Create(this.InformationBillboardArchetype, this.InformationBillboardsRoot);
                }
                else
                {
                    billboard = this.Factory.Create(this.FeedbackBillboardArchetype, this.FeedbackBillboardsRoot);
                }

                (data.BillboardType == EBillboardType.Information ? this.InformationBillboards : this.FeedbackBillboards).Add(billboard);

                billboard.Initialize();
            }
            else
            {
                if (billboard.BillboardData != null)
                {
                    // A reused free slot still pointing at disposed data is detached from it,
                    // while an entry already bound to the same data only has its state cleared
                    // before Setup.
                    if (billboard.BillboardData != data) billboard.BillboardData = null;
                    else billboard.BillboardData.ClearState();
                }
            }

            return billboard;
        }

        /// <summary>
        /// Matching uses Equals, unlike GetOrAddBillboard and HasData, which compare references.
        /// </summary>
        public void RemoveBillboard(PCBillboardData data)
        {
            if (data == null) return;

            var billboardType = data.BillboardType;

            if (billboardType == EBillboardType.Root)
            {
                if (data.Equals(this.RootBillboard.BillboardData))
                    this.RootBillboard.HideAndRelease();
            }
            else
            {
                foreach (var billboard in billboardType == EBillboardType.Information ? this.InformationBillboards : this.FeedbackBillboards)
                {
                    if (billboard != null && data.Equals(billboard.BillboardData)) billboard.HideAndRelease();
                }

                // Feedback entries do not affect the information layout, so only information
                // removals redo padding and the root icon check.
                if (billboardType != EBillboardType.Information)
                    return;

                this.AdjustInformationBillboardsLayoutPaddings();

                this.AdjustInfoBillboardPositionDependingOnRootBillboardIconState = true;
            }
        }

        /// <summary>
        /// Side padding is applied only when more than one information entry is live; with the
        /// default of 4, two live entries get 4 on each side and a single entry gets 0.
        /// </summary>
        private void AdjustInformationBillboardsLayoutPaddings()
        {
            if (this.InformationBillboards.Count(b => b.DataIsAlive) > 1)
            {
                this.InformationBillboardsLayout.padding.left = this.InformationBillboardsLayoutPadding;
                this.InformationBillboardsLayout.padding.right = this.InformationBillboardsLayoutPadding;
            }
            else
            {
                this.InformationBillboardsLayout.padding.left = 0;
                this.InformationBillboardsLayout.padding.right = 0;
            }
        }

        /// <summary>
        /// Releases every billboard but leaves the follow target and the lists intact; Clear is the
        /// call that resets those.
        /// </summary>
        public void HideAndRelease()
        {
            this.RootBillboard.HideAndRelease();

            foreach (var billboard in this.InformationBillboards)
            {
                if (billboard != null)
                    billboard.HideAndRelease();
            }

            foreach (var billboard in this.FeedbackBillboards)
            {
                if (billboard != null)
                    billboard.HideAndRelease();
            }
        }

        private static Color WhiteColor = Color.white;

        /// <summary>
        /// Order matters: position and scale are fixed from the current pivot first, then each
        /// billboard runs its late update, and the root layout is arranged last from the
        /// billboards' resulting state.
        /// </summary>
        public void OnLateUpdate()
        {
            // Movement of the followed transform or of the camera is enough to request a refresh.
            if (this.TransformToFollow != null && !this.TransformToFollow.SafeIsUnityNull() && (this.TransformToFollow.hasChanged || RTS_Camera.Instance.WasSomeMovements))
                this.DoRefreshPosAndScale = true;

            if (!this.HiddenByGroup && this.DoRefreshPosAndScale)
                this.FixPosAndScaleBeforeUpdate();

            this.LateUpdateBillboards();

            if (!this.HiddenByGroup && this.DoRefreshPosAndScale)
                this.FixBillboardsPosAfterUpdate();

            // Cleared at the end so ShowHandler does not run this update again until new changes
            // are flagged.
            this.WasChangesAfterUpdate = false;
        }

        /// <summary>
        /// Returns whether the root icon is treated as hidden in favour of information billboards.
        /// No root data or an inactive root gives false. A warning root with an icon sprite hides
        /// the information root and keeps its icon on. Otherwise any info billboards switch the
        /// icon off and give true, and none switch it back on when it has a sprite.
        /// </summary>
        private bool TryHideBillboardDependingOnImportanceState(bool anyInfoBillboards, bool rootBillboardActive = false)
        {
            var rootBillboardData = this.RootBillboard.RootBillboardData;

            if (rootBillboardData == null || !rootBillboardActive)
            {
                return false;
            }

            if (rootBillboardData.IsWarningBillboard && rootBillboardData.IconSprite)
            {
                this.InformationBillboardsRoot.gameObject.TrySetActive(false);

                // The icon is turned back on only when it is currently off and has a sprite to
                // show.
                if (this.RootBillboard.Icon.isActiveAndEnabled) return false;

                if (this.RootBillboard.Icon.sprite)
                    this.RootBillboard.Icon.enabled = true;

                return false;
            }

            if (anyInfoBillboards)
            {
                if (!this.RootBillboard.Icon.isActiveAndEnabled) return true;

                this.RootBillboard.Icon.enabled = false;

                return true;
            }

            if (this.RootBillboard.Icon.isActiveAndEnabled) return false;

            if (this.RootBillboard.Icon.sprite)
                this.RootBillboard.Icon.enabled = true;

            return false;
        }

        /// <summary>
        /// Each step feeds the next: the pivot gives the camera distance, the distance gives scale
        /// and InViewMargin, and both pivot and margin are used to place the canvas.
        /// </summary>
        public void FixPosAndScaleBeforeUpdate()
        {
            this.UpdateLastPivotPost();

            this.UpdateDistanceToCamera();

            this.FixScaleByDistanceToCamera();

            this.FixPositionInView();
        }

        /// <summary>
        /// If the override is zero and no transform exists, LastPivotPos keeps its previous value,
        /// and LastPivotPosFromTransform is left unchanged whenever the override is used.
        /// </summary>
        private void UpdateLastPivotPost()
        {
            if (this.PivotPosToOverride.IsNotZero())
            {
                this.LastPivotPos = this.PivotPosToOverride;
            }
            else
            {
                //there has to be a TransformToFollow, due to the previous check in the controller, but let's keep it as failsafe
                if (this.TransformToFollow)
                {
                    this.LastPivotPosFromTransform = this.TransformToFollow.position;

                    // Both axes add the terrain manager's shared label offset plus this handler's
                    // own offsets; the vertical one is the followed object's height when
                    // available.
                    this.LastPivotPosFromTransform.y += this.TerrainGridManager.Value.BillboardLabelOffset.y + this.AdditionalPositionOffsetVertical;
                    this.LastPivotPosFromTransform.x += this.TerrainGridManager.Value.BillboardLabelOffset.x + this.AdditionalPositionOffsetHorizontal;

                    this.LastPivotPos = this.LastPivotPosFromTransform;
                }
            }
        }

        /// <summary>
        /// Caches the camera forward along with the distance, so the behind-camera test later in
        /// the same pass uses the same camera snapshot.
        /// </summary>
        private void UpdateDistanceToCamera()
        {
            var centerDistance = this.LastPivotPos - RTS_Camera.Instance.LastPosition;

            this.DistanceToCamera = centerDistance.magnitude;
            this.CameraForward = RTS_Camera.Instance.LastForward;
        }

        /// <summary>
        /// Farther billboards get lower orders so nearer ones draw on top. Distance 0 gives 0, 2500
        /// gives -32767 × 0.5 = -16383.5, which the int cast truncates to -16383, and 5000 or more
        /// gives -32767, keeping the value within the signed 16-bit range.
        /// </summary>
        public static int GetSortingOrder(float distanceToCamera)
        {
            return (int)(-32767 * Mathf.Clamp(distanceToCamera / 5000, 0f, 1f));
        }

        private void FixScaleByDistanceToCamera()
        {
            int order = GetSortingOrder(this.DistanceToCamera);
            // Written only on change, so a moving camera does not reassign an unchanged sorting
            // order.
            if (this.MyCanvas.sortingOrder != order)
                this.MyCanvas.sortingOrder = order;

            var distanceScale =
                GetDistanceScale(
                    DistanceToCamera,
                    BillboardDefaults,
                    TerrainGridManager.Value.LegacyWorldRescaler);

            // Uniform scale is the width captured in Initialize times the distance factor.
            this.ThisTransform.localScale = this.DefaultScale * distanceScale * Vector3.one;

            // Example: sizeDelta.x 200, distance scale 0.8 and edge margin 20 give 200 × 0.8 × 0.5
            // + 20 = 100 canvas units.
            this.InViewMargin = this.ThisTransform.sizeDelta.x * distanceScale * 0.5f + this.FixToViewEdgeMargin;
        }

        /// <summary>
        /// factor is the distance over range × world multiplier, clamped to 0..1. The blend target
        /// simplifies to (1 - factor)², so the scale drops from 1 toward 1 - influence as distance
        /// grows, then is floored at 1 - MaxScaleReduction.
        /// </summary>
        public static float GetDistanceScale(float distanceToCamera, PCBillboardDefaultsAsset billboardDefaults, float worldScaleMultiplier)
        {
            var factor = Mathf.Clamp(distanceToCamera / (billboardDefaults.ReduceScaleBelowDistanceToCameraRange * worldScaleMultiplier), 0f, 1f);

            // Example: range 100, multiplier 1, distance 50 gives factor 0.5 and target 0.25; with
            // influence 0.6 the lerp gives 1 + (0.25 - 1) × 0.6 = 0.55, and a MaxScaleReduction of
            // 0.4 then lifts it to the 0.6 floor.
            var distanceScale = Mathf.Lerp(1f, 1f - (1f - Mathf.Pow(1f - factor, 2f)), billboardDefaults.ReduceScaleByDistanceToCameraInfluence);

            if (distanceScale < (1f - billboardDefaults.MaxScaleReduction))
            {
                distanceScale = 1f - billboardDefaults.MaxScaleReduction;
            }

            return distanceScale;
        }


        private void FixPositionInView()
        {
            //rescale pos - the thisTransform has 0.5, 0.5 anchor, so the size is the half
            //also the position can be negative
            //now fix the 0, 0 point - in the pos calculation it is an upper left point
            //but it should be middle point
            this.UpdateNewPosInView();

            // The anchored position is assigned only when it changes, avoiding needless layout
            // work on a still frame.
            if (!this.ThisTransform.anchoredPosition.Equals(this.NewPosInView))
            {
                this.ThisTransform.anchoredPosition = this.NewPosInView;
            }
        }

        private void UpdateNewPosInView()
        {
            // WorldToScreenPoint returns pixels from the bottom-left; the Vector3 to Vector2
            // conversion drops depth.
            this.NewPosInView = RTS_Camera.Instance.GetThisCamera.WorldToScreenPoint(this.LastPivotPos);

            // Dividing by the canvas scale factor converts pixels into the same units as ViewWidth
            // and ViewHeight; with a zero factor the value stays in pixels.
            if (this.ViewScaleFactor != 0f)
                this.NewPosInView /= this.ViewScaleFactor;

            // The behind-camera fix must come before the edge fix, because it pushes the point
            // outside the view so that the edge pass then pins it.
            this.FixNewPosInViewIfBefindCamera();

            this.FixNewPosInViewByEdges();
        }

        /// <summary>
        /// Behind the camera the projected point is mirrored, so pinned billboards reflect it
        /// through the view, turn it into a direction from the center and push it a full view size
        /// out. Example with 1920×1080: raw (400, 300) becomes (1520, 780), then (560, 240), then
        /// direction (0.919, 0.394), then (1765, 425), and finally (2725, 965), outside the view.
        /// </summary>
        private void FixNewPosInViewIfBefindCamera()
        {
            if (this.CheckIsBehindCamera()) //just to be sure it will not set to the wrong position in some edge case
            {
                if (this.FixToEdges)
                {
                    //important! to fix diagonal also the horizontal should be fixed
                    //just with vertical, the result is the vertical line near the root selection 
                    this.NewPosInView.x = this.ViewWidth - this.NewPosInView.x;
                    this.NewPosInView.y = this.ViewHeight - this.NewPosInView.y;

                    this.NewPosInView.x -= this.ViewHalfWidth;
                    this.NewPosInView.y -= this.ViewHalfHeight;

                    this.NewPosInView.Normalize();

                    this.NewPosInView.x *= this.ViewWidth;
                    this.NewPosInView.y *= this.ViewHeight;

                    this.NewPosInView.x += this.ViewHalfWidth;
                    this.NewPosInView.y += this.ViewHalfHeight;

                    this.IsVisibleInCanvasView = true;
                }
                else
                {
                    // Unpinned billboards are parked at the same spot HideHandler uses and marked
                    // not visible, so ShouldBeVisibleInView will hide the canvas.
                    this.NewPosInView.x = -this.ViewHalfWidth;
                    this.NewPosInView.y = -this.ViewHalfHeight;

                    this.IsVisibleInCanvasView = false;
                }
            }
            else
            {
                this.IsVisibleInCanvasView = true;
            }
        }

        /// <summary>
        /// A point exactly on the camera plane (dot product of zero) also counts as behind.
        /// </summary>
        private bool CheckIsBehindCamera()
        {
            return Vector3.Dot(this.LastPivotPos - RTS_Camera.Instance.LastPosition, this.CameraForward) <= 0;
        }

        /// <summary>
        /// Unpinned billboards stay visible while within InViewMargin outside the view, so a partly
        /// visible label is not cut early. Pinned ones must stay InViewMargin inside; if they do
        /// not, they are moved along the ray from the view center onto the rectangle inset by that
        /// margin.
        /// </summary>
        private void FixNewPosInViewByEdges()
        {
            bool isVisibleInViewEdges = false;
            if (this.IsVisibleInCanvasView)
            {
                if (this.FixToEdges)
                {
                    this.IsVisibleInCanvasView =
                        this.NewPosInView.x >= this.InViewMargin && this.NewPosInView.x <= this.ViewWidth - this.InViewMargin &&
                        this.NewPosInView.y >= this.InViewMargin && this.NewPosInView.y <= this.ViewHeight - this.InViewMargin;

                }
                else
                {
                    this.IsVisibleInCanvasView =
                        this.NewPosInView.x >= -this.InViewMargin && this.NewPosInView.x <= this.ViewWidth + this.InViewMargin &&
                        this.NewPosInView.y >= -this.InViewMargin && this.NewPosInView.y <= this.ViewHeight + this.InViewMargin;
                }

                // Runs only for pinned billboards found outside the inset rectangle, including
                // those pushed out by the behind-camera fix.
                if (!this.IsVisibleInCanvasView && this.FixToEdges)
                {
                    var prevNewPosInView = this.NewPosInView;

                    Vector2 newPosInView = this.NewPosInView;

                    //shift to up left center
                    newPosInView.x -= this.ViewHalfWidth;
                    newPosInView.y -= this.ViewHalfHeight;

                    newPosInView.Normalize();
                    var normalizedViewPos = newPosInView;

                    // With a zero x direction the scale stays at MaxValue, the height test below
                    // fails, and the y edge is used.
                    var scale = float.MaxValue;

                    if (normalizedViewPos.x != 0f)
                        scale = 1 / Mathf.Abs(normalizedViewPos.x); //for horizontal always the scale quotient will be equal or smaller

                    var scaleViewMaxWidth = this.ViewHalfWidth - this.InViewMargin;
                    var scaleViewMaxHeight = this.ViewHalfHeight - this.InViewMargin;

                    // Tries the left or right edge first and keeps it if the y reached there fits
                    // the height. Example with 1920×1080, margin 100 and direction (0.972, 0.234):
                    // scale 1.029 and 0.234 × 1.029 × 860 = 207 ≤ 440, giving (860, 207), which
                    // becomes (1820, 747) after shifting back.
                    if (Mathf.Abs(normalizedViewPos.y * scale * scaleViewMaxWidth) <= scaleViewMaxHeight)
                    {
                        //is pos inside view height or - the x fraction is higher, the y will not be outside to right
                        newPosInView = scale * scaleViewMaxWidth * normalizedViewPos;
                    }
                    else
                    {
                        //the x will be outside, so take y edge as base
                        if (normalizedViewPos.y != 0f)
                            scale = 1 / Mathf.Abs(normalizedViewPos.y);

                        newPosInView = scale * scaleViewMaxHeight * normalizedViewPos;
                    }

                    //reverse shift to up left edge
                    newPosInView.x += this.ViewHalfWidth;
                    newPosInView.y += this.ViewHalfHeight;

                    // The pull toward the edge point grows with how far outside the point is,
                    // divided by one plus the edge margin; far points snap fully, and barely
                    // outside ones blend partway, which also fades the pointer in through the same
                    // value.
                    var interpolateValue = (newPosInView - prevNewPosInView).magnitude / (1 + this.FixToViewEdgeMargin);
                    interpolateValue = Mathf.Clamp01(interpolateValue);

                    this.NewPosInView = Vector2.Lerp(this.NewPosInView, newPosInView, interpolateValue);

                    this.IsVisibleInCanvasView = true;

                    isVisibleInViewEdges = true;

                    this.FixToEdgePointerCanvasGroup.alpha = interpolateValue;

                    // The pointer sits where the direction crosses its area, with (-1..1) mapped
                    // to anchors 0..1, and it turns from up toward the direction; for direction
                    // (0.972, 0.234) that is anchor (0.986, 0.617) and about -76.5 degrees.
                    this.FixToEdgePointerHolder.anchorMin = this.FixToEdgePointerHolder.anchorMax = (normalizedViewPos + Vector2.one) * 0.5f;
                    this.FixToEdgePointerHolder.rotation = Quaternion.Euler(0f, 0f, Vector2.SignedAngle(Vector2.up, normalizedViewPos));
                }
            }

            // The edge pointer area is shown only on frames where a pinned billboard was actually
            // moved onto the edge.
            this.FixToEdgePointerArea.gameObject.TrySetActive(isVisibleInViewEdges);
        }

        private void LateUpdateBillboards()
        {
            this.RootBillboard.ExecuteLateUpdate();
            bool haveAnyInfoBillboardWarning = false;
            Color iconToSetColor = WhiteColor;

            // Counts are read before each loop, so entries added during a late update are not
            // visited until the next frame.
            var billboardsToExecuteLateUpdate = this.InformationBillboards.Count;
            for (int i = 0; i < billboardsToExecuteLateUpdate; i++)
            {
                var billboard = this.InformationBillboards[i];
                billboard.ExecuteLateUpdate();

                // In list order, an entry with a mini icon color always sets the color, and an
                // entry without one contributes its own icon color only until some earlier entry
                // enabled its warning icon, so later plain colors do not override a warning; with
                // no data the icon stays white.
                if (billboard.BillboardData != null)
                {
                    if (billboard.BillboardData.MiniIconColor.HasValue)
                        iconToSetColor = (Color)billboard.BillboardData.MiniIconColor;
                    else if (!haveAnyInfoBillboardWarning)
                        iconToSetColor = billboard.BillboardData.IconColor;

                    if (billboard.BillboardData != null && billboard.BillboardData.EnableWarningIcon)
                        haveAnyInfoBillboardWarning = true;
                }
            }

            this.MiniWarningBillboardsIcon.color = iconToSetColor;

            billboardsToExecuteLateUpdate = this.FeedbackBillboards.Count;
            for (int i = 0; i < billboardsToExecuteLateUpdate; i++)
            {
                this.FeedbackBillboards[i].ExecuteLateUpdate();
            }

            // Runs after every billboard's late update, so it sees their final raycast targets for
            // this frame.
            this.UpdateGraphicRaycaster();
        }

        private void UpdateGraphicRaycaster()
        {
            // Work happens only after MarkToUpdateGraphicRaycaster and the flag is cleared here,
            // so each request is one check.
            if (this.DoMyGraphicRaycasterUpdate)
            {
                this.DoMyGraphicRaycasterUpdate = false;

                var graphicRaycaster = this.MyGraphicRaycaster;

                // The raycaster stays on while any background accepts raycasts; list entries count
                // only when their object is active, and the root is checked regardless of its
                // active state.
                if (this.RootBillboard.MainBackground.raycastTarget
                    || this.InformationBillboards.Any(b => b.gameObject.activeSelf && b.MainBackground.raycastTarget)
                    || this.FeedbackBillboards.Any(b => b.gameObject.activeSelf && b.MainBackground.raycastTarget))
                    graphicRaycaster.enabled = true;
                else
                    graphicRaycaster.enabled = false;
            }
        }

        /// <summary>
        /// The root counts as shown only when its object is active and either its background has
        /// some alpha or its icon is enabled; that result drives every offset below.
        /// </summary>
        private void FixBillboardsPosAfterUpdate()
        {
            bool isActiveRootBillboard = this.RootBillboard.gameObject.activeSelf && (this.RootBillboard.MainBackground.color.a > 0f || this.RootBillboard.Icon.isActiveAndEnabled);

            bool anyInfoBillboards = this.IsAnyInPCUIBillboardList(this.InformationBillboards, billboard => billboard.DataIsVisible);
            bool anyFeedbackBillboards = this.IsAnyInPCUIBillboardList(this.FeedbackBillboards, billboard => billboard.DataIsVisible);

            var rootBillboardData = this.RootBillboard.RootBillboardData;
            // An active warning root suppresses the information root even when info billboards
            // have visible data.
            bool anyInfoBillboardsToShow = anyInfoBillboards && (!isActiveRootBillboard || rootBillboardData == null || !rootBillboardData.IsWarningBillboard); //from some reason, some billboards will show up in info billboards, when there is root billboard and info billboard with warning, there is no reason to show any other info

            // Mini icon distance applies beyond its threshold when the root has no live data, or
            // its data is neither selected nor a warning.
            bool isDistanceOfMiniIconWarning = this.DistanceToCamera > this.BillboardDefaults.DistanceToCameraMiniIconThreshold
                && (!this.RootBillboard.DataIsAlive || !this.RootBillboard.BillboardData.Selected && !this.RootBillboard.BillboardData.IsWarningBillboard);

            // Outside the default view every visible info billboard counts as a warning; in it, at
            // least one visible info entry must be a warning billboard.
            bool haveAnyInfoWarning = anyInfoBillboards && (!this.DefaultView.Value.IsActiveView() ||
                                                            this.IsAnyInPCUIBillboardList(this.InformationBillboards, billboard => billboard.DataIsVisible && billboard.BillboardData.IsWarningBillboard));
            // The information root shows when allowed, and either it has no warning and is within
            // the information distance threshold, or it is not at mini icon distance; otherwise
            // the mini warning icon below takes its place.
            this.InformationBillboardsRoot.gameObject.TrySetActive(anyInfoBillboardsToShow && (!haveAnyInfoWarning && this.DistanceToCamera <= this.BillboardDefaults.DistanceToCameraInformationBillboardThreshold || !isDistanceOfMiniIconWarning));

            this.MiniWarningBillboardsIcon.gameObject.TrySetActive(isDistanceOfMiniIconWarning && haveAnyInfoWarning);

            if (this.AdjustInfoBillboardPositionDependingOnRootBillboardIconState)
            {
                // A warning root counts as active here even if nothing of it is drawn, so its icon
                // can be re-enabled.
                this.RootBillboardIconHidden = this.TryHideBillboardDependingOnImportanceState(anyInfoBillboards, isActiveRootBillboard || rootBillboardData != null && rootBillboardData.IsWarningBillboard);
                this.AdjustInfoBillboardPositionDependingOnRootBillboardIconState = false;
            }

            if (anyInfoBillboards)
            {
                // With no visible root, or with its icon hidden, the information row and the mini
                // icon drop to a fixed height of 7 instead of sitting at the default offset.
                var offset = new Vector3(0f, isActiveRootBillboard && !this.RootBillboardIconHidden ? this.DefaultInformationsRootOffset : 7f, 0f);
                this.InformationBillboardsRoot.anchoredPosition = offset;
                this.MiniWarningBillboardsIcon.rectTransform.anchoredPosition = offset;
            }

            this.FeedbackBillboardsRoot.gameObject.TrySetActive(anyFeedbackBillboards);
            if (anyFeedbackBillboards)
            {
                // Feedback stacks above what is shown. Example with information default 30 and
                // feedback default 60: root and info give 30 + 30 = 60, root only gives 30, info
                // only gives 30, and neither gives 0.
                this.FeedbackBillboardsRoot.anchoredPosition = new Vector3(0f, (isActiveRootBillboard ? this.DefaultInformationsRootOffset : 0f) +
                                                                               (anyInfoBillboards ? this.DefaultFeedbacksRootOffset - this.DefaultInformationsRootOffset : 0f), 0f);
            }

            // The edge pointer area's top is lowered by 50 when no root is shown, and it is
            // rewritten only when that state flips.
            if (this.RootWasActive != isActiveRootBillboard)
            {
                this.FixToEdgePointerArea.offsetMax = new Vector2(0f, isActiveRootBillboard ? 0 : -50);
                this.RootWasActive = isActiveRootBillboard;
            }
        }

        /// <summary>
        /// Meant to follow OnLateUpdate, since it reads the visibility computed by the projection
        /// and edge checks.
        /// </summary>
        public void FixVisibilityAfterUpdate()
        {
            if (this.ShouldBeVisibleInView())
            {
                this.ShowHandler();
            }
            else
            {
                this.HideHandler();
            }
        }

        /// <summary>
        /// Checks the list in index order, stops at the first match, and returns false for an empty
        /// list.
        /// </summary>
        private bool IsAnyInPCUIBillboardList(System.Collections.Generic.List<PCUIBillboard> billboards, Predicate<PCUIBillboard> predicate)
        {
            for (int i = 0, count = billboards.Count; i < count; i++)
            {
                var billboard = billboards[i];

                if (predicate(billboard)) return true;
            }

            return false;
        }

        /// <summary>
        /// Drops references to injected services and views once this object is destroyed.
        /// </summary>
        private void OnDestroy()
        {
            this.UIController = null;
            this.DefaultView = null;
            this.UIBillboardsView = null;
        }
    }
}
