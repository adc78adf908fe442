/*
 * Keeps one object's list of world-space billboards (root, information and feedback kinds),
 * creating them or reusing an existing one, hiding them and pruning disposed ones each frame.
 * Creation and refresh go through AddOrRefreshBillboard; the service, workforce, managing and
 * structure-state helpers are thin wrappers that fix its type, style and flags. A billboard is
 * identified by its type and icon sprite, so at most one entry per pair is created and later calls
 * refresh that entry. Hiding goes through HideBillboard, which also marks the other visible root
 * billboards dirty and shows them again. Two flags cache whether any billboard exists or is
 * visible; several methods return early on them, and OnLateUpdate rebuilds both each frame.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PC.Buildings;
using PC.UI;
using PC.WorldView;
using Sirenix.OdinInspector;
using UnityEngine;
using Zenject;

namespace PC.WorldView
{
    /// <summary>
    /// Represents a managed collection of PCBillboardData, handling their current states, 
    /// rendering updates, and associated tooltips within the game world view.
    /// </summary>
    public class PCBillboards
    {
        /// <summary>
        /// The list of currently active billboard data instances managed by this collection.
        /// </summary>
        [UnityEngine.SerializeField]
        public System.Collections.Generic.List<PCBillboardData> Billboards = new List<PCBillboardData>();

        /// <summary>
        /// Indicates whether this collection contains any active billboards, regardless of visibility.
        /// </summary>
        [SerializeField]
        private bool _HaveSomeBillboards;

        /// <summary>
        /// Indicates whether this collection contains any currently visible billboards.
        /// </summary>
        [SerializeField]
        private bool _HaveSomeVisibleBillboards;

        /// <summary>
        /// Injected reference to the controller managing the global world view state.
        /// </summary>
        [Zenject.Inject]
        private PCWorldViewController WorldViewController;

        /// <summary>
        /// The reference transform to which all billboards in this collection are attached and rendered relative to.
        /// </summary>
        private Transform TargetTransform;

        /// <summary>
        /// Local cached scale multiplier applied to individual billboard renders.
        /// </summary>
        private Vector3 ScaleMultiplier = Vector3.one * .5f;

        /// <summary>
        /// Local cached scale multiplier applied to the textual content within individual billboard renders.
        /// </summary>
        private float ContentScaleMultiplier = 1;

        /// <summary>
        /// Flag indicating whether the structural tooltip for these billboards requires an update.
        /// </summary>
        public bool ShouldUpdateTooltip;

        /// <summary>
        /// Specialized color value used to render needs-based icons within tooltips.
        /// </summary>
        public static readonly Color NeedIconBackgroundColor = new Color(0, 0, 0, .8f);

        /// <summary>
        /// Holds a set of BillboardData that have been changed and needs to be rerendered on PCBillboardsRenderer
        /// </summary>
        public static HashSet<PCBillboardData> BillboardsDataToAddOrRefresh = new();

        /// <summary>
        /// Holds a set of BillboardData objects that have been marked for removal from the renderers.
        /// </summary>
        public static HashSet<PCBillboardData> BillboardsDataToRemove = new();

        /// <summary>
        /// Handles state cleanup when the game initializes or reloads scenes.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        static void ResetStaticFieldsOnGameStart()
        {
            // Both sets are static and shared by every instance, so they are replaced with empty
            // ones at play start and entries from an earlier session don't carry over.
            BillboardsDataToAddOrRefresh = new HashSet<PCBillboardData>();
            BillboardsDataToRemove = new HashSet<PCBillboardData>();
        }

        /// <summary>
        /// Public accessor confirming whether this collection contains any active data objects.
        /// </summary>
        public bool HaveSomeBillboards => _HaveSomeBillboards;
        
        /// <summary>
        /// Public accessor confirming whether this collection contains any visible data objects.
        /// </summary>
        public bool HaveSomeVisibleBillboards => _HaveSomeVisibleBillboards;

        /// <summary>
        /// Resolves the standard default view container instance.
        /// </summary>
        private IView DefaultView => WorldViewController.DefaultView.Value;

        /// <summary>
        /// Initializes the billboard collection with required dependencies and configurations.
        /// </summary>
        /// <param name="worldViewController">The manager instance.</param>
        /// <param name="targetTransform">The transform to attach to.</param>
        /// <param name="scaleMultiplier">Base scaling ratio.</param>
        /// <param name="contentScaleMultiplier">Optional text-specific scaling ratio.</param>
        /// <returns>The initialized PCBillboards instance.</returns>
        public PCBillboards Initialize(PCWorldViewController worldViewController, Transform targetTransform,
            float scaleMultiplier, float contentScaleMultiplier = 1)
        {
            // An explicitly passed controller replaces whatever was injected, so later lookups
            // (DefaultView, tooltip info, state data) go through this one.
            WorldViewController = worldViewController;
            // Runs before the scale fields are set; it only touches the target and the billboards
            // that follow it.
            SetTargetTransform(targetTransform);
            ScaleMultiplier = Vector3.one * scaleMultiplier;
            ContentScaleMultiplier = contentScaleMultiplier;
            return this;
        }

        public void SetTargetTransform(Transform targetTransform)
        {
            // Only billboards that followed the previous target are moved to the new one;
            // billboards following some other transform keep it. On the first call the previous
            // target is null, so billboards with no follow transform pick up the new one.
            List<PCBillboardData> billboards = Billboards;
            int count = billboards.Count;
            for (int index2 = 0; index2 < count; ++index2)
            {
                PCBillboardData billboard = billboards[index2];
                if (ReferenceEquals(billboard.TransformToFollow, TargetTransform))
                    billboard.TransformToFollow = targetTransform;
            }

            // Assigned after the loop because the loop compares against the old target.
            TargetTransform = targetTransform;
        }

        /// <summary>
        /// Returns whatever SetTargetTransform or Initialize last assigned; null before either
        /// runs.
        /// </summary>
        public Transform GetTargetTransform()
        {
            return TargetTransform;
        }

        /// <summary>
        /// Executes per-frame updates for all billboards in this collection, cleaning up disposed instances.
        /// </summary>
        public void OnLateUpdate()
        {
            // The flag is set by AddOrRefreshBillboard and rebuilt below, so while it is false no
            // billboard is updated and disposed entries stay in the list.
            if (!HaveSomeBillboards)
                return;
            // Both flags are recomputed from scratch: they end true only if some surviving
            // billboard, or some visible one, is seen this pass.
            _HaveSomeBillboards = false;
            _HaveSomeVisibleBillboards = false;
            // Walks backwards so RemoveAt does not shift entries that have not been visited yet.
            for (int index = Billboards.Count - 1; index >= 0; --index)
            {
                PCBillboardData billboard = Billboards[index];
                if (billboard.Disposed)
                {
                    Billboards.RemoveAt(index);
                }
                else
                {
                    _HaveSomeBillboards = true;
                    // Only billboards flagged as updatable get a per-frame update; the rest are
                    // still counted for the flags.
                    if (billboard.Updatable)
                        billboard.OnLateUpdate();
                    if (billboard.Visible)
                        _HaveSomeVisibleBillboards = true;
                }
            }
        }

        public PCBillboardData AddOrRefreshBillboard(EBillboardType type, string text, Sprite icon, Color color,
            float overrideAlpha = 1f, bool isDepositBillboard = false, bool isWarningBillboard = false,
            bool activeRotator = false, object referenceObject = null, string bottomText = "",
            bool forceOverrideIconColor = false, EBillboardBackgroundStyle bgStyle = EBillboardBackgroundStyle.DefaultBgEnabled,
            ERootBillboardFillerStyle fillerStyle = ERootBillboardFillerStyle.NoFiller,
            Color? backgroundColor = null, float overrideIconScale = 1f, Color? miniIconColor = null)
        {
            // Deposit billboards keep the alpha already in the color; all others take
            // overrideAlpha, so the default of 1 makes them opaque.
            if (!isDepositBillboard)
                color.a = overrideAlpha;
            PCBillboardData billboardData = null;
            var billboards = Billboards;
            int billboardsCount = billboards.Count;
            // A billboard is reused when it has the same type and icon sprite; the first match
            // wins and the method returns from inside the loop.
            for (int index = 0; index < billboardsCount; ++index)
            {
                PCBillboardData b = billboards[index];
                if (b != null && b.BillboardType == type && b.IconSprite == icon)
                {
                    // A billboard that was being removed is revived, so a refresh during removal
                    // keeps it instead of adding a duplicate.
                    if (b.DuringRemove)
                        b.SetDuringRemove(false);
                    // Refreshing an information billboard updates its warning state; a root
                    // billboard is instead checked against the other root billboards below.
                    if (b.BillboardType == EBillboardType.Information)
                        (b as PCInformationBillboardData).SetIsWarning(isWarningBillboard);
                    else if (b.BillboardType == EBillboardType.Root)
                    {
                        for (int j = 0; j < billboardsCount; j++)
                        {
                            var otherB = billboards[j];

                            // Any other visible root billboard is enough to mark this one dirty;
                            // the break stops after the first found.
                            if (otherB != null && otherB.BillboardType == EBillboardType.Root && otherB != b &&
                                otherB.Visible == true)
                            {
                                b.IsDirty = true;
                                break;
                            }
                        }
                    }

                    b.IsFromDeposit = isDepositBillboard;
                    b.RefreshBackgroundStyle(bgStyle);
                    // A null text keeps the current label, while an empty string clears it. Filler
                    // style, rotator, mini icon color, icon scale and forced icon color are
                    // applied only when a billboard is created, not here.
                    b.Refresh(text == null ? b.LabelString : text, icon, color, referenceObject, bottomText, backgroundColor);
                    _HaveSomeVisibleBillboards = true;
                    // On refresh the tooltip is flagged for update only when the billboard came
                    // out dirty.
                    if (b.IsDirty)
                        ShouldUpdateTooltip = true;

                    return b;
                }
            }

            // Scaling a Color scales all four channels. For color (1, 0.5, 0, 1) this gives (0.2,
            // 0.1, 0, 0.2); with an icon and overrideAlpha above zero the alpha becomes 1, giving
            // (0.2, 0.1, 0, 1).
            Color color2 = color * 0.2f;
            if ((icon != null) && overrideAlpha > 0)
                color2.a = 1;
            // Only these three types create a billboard; the steps after the switch dereference
            // the result.
            switch (type)
            {
                case EBillboardType.Root:
                    // activeRotator decides which of two color arguments gets the color; the other
                    // gets transparent black. The icon tint is the color only when
                    // forceOverrideIconColor is set, else white.
                    PCRootBillboardData rootBillboardData = new PCRootBillboardData();
                    billboardData = rootBillboardData;
                    (rootBillboardData as PCRootBillboardData).Initialize(TargetTransform, Color.white, text,
                        default, forceOverrideIconColor ? color : Color.white, icon, bottomText,
                        color2,
                        activeRotator ? color : new Color(0, 0, 0, 0), !activeRotator ? color : new Color(0, 0, 0, 0),
                        0f, null, Color.red, 0f, null, Color.red, 0.5f, null);
                    (billboardData as PCRootBillboardData).IsFromDeposit = isDepositBillboard;
                    // These properties are set after Initialize, so they are not overwritten by
                    // it.
                    billboardData.PrimaryColor = color;
                    billboardData.MiniIconColor = miniIconColor;
                    billboardData.ForceOverrideIconColor = forceOverrideIconColor;
                    billboardData.ReferenceObject = referenceObject;
                    billboardData.IsWarningBillboard = isWarningBillboard; 
                    
                    // Any root billboard with an icon is made interactable.
                    if (icon != null)
                        billboardData.IsInteractableForced = true;

                    // The three filler styles map onto two flags, and at most one of them is ever
                    // enabled.
                    switch (fillerStyle)
                    {
                        case ERootBillboardFillerStyle.HorizontalFiller:
                            billboardData.EnableOuterFiller = false;
                            billboardData.EnableHorizontalFiller = true;
                            break;
                        case ERootBillboardFillerStyle.OuterFiller:
                            billboardData.EnableOuterFiller = true;
                            billboardData.EnableHorizontalFiller = false;
                            break;
                        case ERootBillboardFillerStyle.NoFiller:
                            billboardData.EnableOuterFiller = false;
                            billboardData.EnableHorizontalFiller = false;
                            break;
                    }
                    break;
                // Warning billboards use a fixed color for both color arguments, deposit ones use
                // white, and the rest use the given color. The background is backgroundColor when
                // given, else red for warnings, the given color for deposits and black otherwise;
                // warning is checked before deposit.
                case EBillboardType.Information:
                    PCInformationBillboardData informationBillboardData = new PCInformationBillboardData();
                    billboardData = informationBillboardData;
                    (informationBillboardData as PCInformationBillboardData).Initialize(TargetTransform,
                        isWarningBillboard ? new Color(1, 0.3372549f, 0.29411766f) : isDepositBillboard ? Color.white : color, text,
                        isWarningBillboard ? new Color(1, 0.3372549f, 0.29411766f) : isDepositBillboard ? Color.white : color, icon,
                        backgroundColor ?? (isWarningBillboard ? Color.red : isDepositBillboard ? color : Color.black), isWarningBillboard, isDepositBillboard);

                    billboardData.PrimaryColor = color;
                    billboardData.MiniIconColor = miniIconColor;
                    billboardData.ReferenceObject = referenceObject;
                    billboardData.IsFromDeposit = isDepositBillboard;

                    // Interactability and tooltips here depend on a reference object; without one
                    // an information billboard is not forced interactable even if it has an icon.
                    if (billboardData.ReferenceObject != null)
                    {
                        // A structure reference gets its tooltip only if the controller returns
                        // tooltip data for it; otherwise the checks fall through to the icon test.
                        if (billboardData.ReferenceObject is PCWorldViewStructure &&
                            WorldViewController.TryGetStructureTooltipInfo(
                                (PCWorldViewStructure)billboardData.ReferenceObject, out var tooltipTitle,
                                out var tooltipPower, out var tooltipStats, out var tooltipAssignedTo,
                                out var structureAlive))
                        {
                            billboardData.SetBillboardTooltip(tooltipTitle, tooltipPower, tooltipStats,
                                tooltipAssignedTo);
                            billboardData.IsInteractableForced = true;
                        }
                        else if (billboardData.ReferenceObject is PCDepositGroup)
                        {
                            // Deposit groups only turn the tooltip on here; its content is not
                            // filled in by this method.
                            billboardData.IsTooltipEnabled = true;
                            billboardData.IsInteractableForced = true;
                        }
                        else if (icon != null)
                            billboardData.IsInteractableForced = true;
                    }
                    break;
                case EBillboardType.Feedback:
                    PCFeedbackBillboardData feedbackBillboardData = new PCFeedbackBillboardData();
                    billboardData = feedbackBillboardData;
                    (feedbackBillboardData as PCFeedbackBillboardData).Initialize(TargetTransform, Color.white, text,
                        Color.white, icon, color);
                    billboardData.PrimaryColor = color;
                    billboardData.MiniIconColor = miniIconColor;
                    billboardData.ReferenceObject = referenceObject;
                    break;
            }

            // Background style and icon scale are applied to every new billboard, whichever type
            // it is.
            billboardData.RefreshBackgroundStyle(bgStyle);
            billboardData.RefreshIconScale(overrideIconScale);
            
            // New billboards are appended, so searches that take the first match prefer older
            // ones.
            Billboards.Add(billboardData);
            _HaveSomeBillboards = true;
            if (billboardData.DuringRemove)
                billboardData.SetDuringRemove(false);
            // A new billboard always triggers a tooltip update, unlike a refresh, which does so
            // only when dirty.
            ShouldUpdateTooltip = true;
            billboardData.Show();
            _HaveSomeVisibleBillboards = true;
            return billboardData;
        }

        /// <summary>
        /// Exact float comparison, so a value that differs only by rounding counts as a different
        /// scale.
        /// </summary>
        public bool HasProperScale(float properScale) => ContentScaleMultiplier == properScale;

        public void SetScale(float scaleMultiplier, float contentScaleMultiplier = -1)
        {
        }

        public void HideBillboard(PCBillboardData billboardData)
        {
            // Null or uninitialized billboards are ignored, which lets callers pass the result of
            // a search that found nothing.
            if (billboardData == null || !billboardData.Initialized)
                return;
            // When a visible billboard is hidden, each other visible root billboard is marked
            // dirty and shown again so it can update its state; hiding one that is already hidden
            // skips this.
            if (billboardData.Visible)
            {
                var billboards = Billboards;
                int billboardCount = billboards.Count;
                for (int index = 0; index < billboardCount; ++index)
                {
                    var b = billboards[index];
                    if (b != null && b.BillboardType == EBillboardType.Root && b != billboardData && b.Visible)
                    {
                        b.IsDirty = true;
                        b.Show();
                    }
                }
            }
            
            // Hide is called even when the billboard is not visible.
            billboardData.Hide();
            ShouldUpdateTooltip = true;
        }

        private void RecalculateBannersPositions()
        {
        }

        public PCBillboardData AddServiceBillboard(PCBuildingService service, string text,
            Color color, float alpha = 1)
        {
            // An information billboard keyed on the service's icon, so adding the same service
            // again refreshes the existing one.
            return AddOrRefreshBillboard(EBillboardType.Information, text, service.GetIcon(),
                color, alpha, bgStyle: EBillboardBackgroundStyle.IconOutlineNoBg);
        }

        public void RemoveServiceBillboard(PCBuildingService service)
        {
            PCBillboardData pcBillboardData;
            // Finds the first billboard of any type whose icon is the service asset's icon and
            // hides it; nothing happens when none matches.
            if ((pcBillboardData = Billboards.FirstOrDefault(a =>
                    a.IconSprite == ((PCBuildingService)service).Asset.Icon)) == null)
                return;
            HideBillboard(pcBillboardData);
        }
        
        public PCBillboardData AddWorkforceBillboard(Sprite icon, string text, Color color, float alpha = 1, bool activeRotator = false)
        {
            // Root billboard keyed on the icon; activeRotator is only used when the billboard is
            // first created.
            return AddOrRefreshBillboard(EBillboardType.Root, text, icon, color,
                alpha, bgStyle: EBillboardBackgroundStyle.IconOutlineNoBg, activeRotator: activeRotator);
        }
        
        public PCBillboardData AddManagingBillboard(Sprite icon, string text, Color color,
            float alpha = 1,
            PCResourceDepositAsset asset = null)
        {
            // Marked as a deposit billboard, so the alpha already in the color is kept rather than
            // replaced by alpha; the icon keeps the given color and is drawn at 0.85 scale.
            return AddOrRefreshBillboard(EBillboardType.Root, text, icon, color,
                alpha, true, bgStyle: EBillboardBackgroundStyle.IconOutlineNoBg, referenceObject: asset, bottomText: "", forceOverrideIconColor: true, overrideIconScale: 0.85f);
        }

        /// <summary>
        /// Hidden billboards stay in the list until disposed, so this is true for any entry with
        /// the icon, whatever its type or visibility.
        /// </summary>
        public bool HaveActiveBillboard(Sprite icon)
        {
            if (!HaveSomeBillboards)
                return false;
            var billboards = Billboards;
            int billboardsCount = billboards.Count;
            for (int index = 0; index < billboardsCount; ++index)
            {
                PCBillboardData b = billboards[index];
                if (b != null && ReferenceEquals(b.IconSprite, icon))
                    return true;
            }

            return false;
        }

        public void RemoveBillboard(EBillboardType type, Sprite icon)
        {
            // Skipped when nothing is visible. Unlike the other removal helpers, every billboard
            // matching type and icon is hidden, not just the first.
            if (!HaveSomeVisibleBillboards)
                return;
            int count = Billboards.Count;
            for (int index = 0; index < count; ++index)
            {
                var b = Billboards[index];
                if (ReferenceEquals(b.IconSprite, icon) && b.BillboardType == type)
                    HideBillboard(b);
            }
        }
        
        /// <summary>
        /// The first billboard with the icon decides: if it is a root billboard it is hidden, and
        /// either way the search stops. With an information billboard listed before a root one with
        /// the same icon, nothing is hidden.
        /// </summary>
        public void RemoveManagingBillboard(Sprite icon)
        {
            var billboards = Billboards;
            int count = billboards.Count;
            for (int index = 0; index < count; ++index)
            {
                var b = billboards[index];
                
                if (ReferenceEquals(b.IconSprite, icon))
                {
                    if (b.BillboardType == EBillboardType.Root)
                        HideBillboard(b);
                    
                    return;
                }
            }
        }
        
        /// <summary>
        /// Hides the first billboard with the icon, whatever its type, and stops.
        /// </summary>
        public void RemoveWorkforceBillboard(Sprite icon)
        {
            var billboards = Billboards;
            int count = billboards.Count;
            for (int index = 0; index < count; ++index)
            {
                var b = billboards[index];
                
                if (ReferenceEquals(b.IconSprite, icon))
                {
                    HideBillboard(b);
                    return;
                }
            }
        }

        public void RemoveAnyServiceBillboardProvidedByBuilding(PCBuilding serviceProviderBuildingArchetype)
        {
            if (serviceProviderBuildingArchetype != null)
            {
                // The null-conditional stops at a building with no ranged function, and the
                // service is removed only when one is found.
                var service = serviceProviderBuildingArchetype.GetAnyFunctionWithRange(true)?.GetService();
                if (service)
                    RemoveServiceBillboard(service);
            }
        }

        /// <summary>
        /// Only information billboards that reference a structure are touched; tooltip data is
        /// fetched again and the billboard's event is raised so listeners redraw. When no data is
        /// returned the old tooltip stays.
        /// </summary>
        public void RefreshTooltipsOnStructureStateBillboards()
        {
            var billboards = Billboards;
            int billboardsCount = billboards.Count;
            for (int index = 0; index < billboardsCount; ++index)
            {
                PCBillboardData billboard = billboards[index];
                PCInformationBillboardData informationBillboardData = billboard as PCInformationBillboardData;
                if (informationBillboardData != null)
                if (billboard.ReferenceObject is PCWorldViewStructure &&
                    WorldViewController.TryGetStructureTooltipInfo(
                        (PCWorldViewStructure)billboard.ReferenceObject, out var tooltipTitle, 
                        out var tooltipPower, out var tooltipStats, out var tooltipAssignedTo, out var structureAlive))
                {
                    billboard.SetBillboardTooltip(tooltipTitle, tooltipPower, tooltipStats, tooltipAssignedTo);
                    informationBillboardData.InvokeEventRefreshBillboardTooltip();
                }
            }
        }

        public void RefreshWarningStructureStateBillboard(PCStructureStateData.StructureState stateType,
            UnityEngine.Object structure = null)
        {
            // Outside the default view the state billboard is removed instead of added, so state
            // billboards only show in that view.
            if (DefaultView.IsActiveView())
            {
                WorldViewController.StatesDataManager.TryGetStateData(stateType, out var stateData);
                    if (stateData.Icon)
                    {
                        Color? backgroundColor = null;
                        
                        // Only the fuel-delivery state gets the dark background; other states fall
                        // back to the information billboard's default.
                        if (stateType == PCStructureStateData.StructureState.NeedsFuelDelivery)
                            backgroundColor = NeedIconBackgroundColor;
                        // An empty text is passed, so on refresh the label is cleared rather than
                        // kept.
                        AddOrRefreshBillboard(EBillboardType.Information, "", stateData.Icon, stateData.IconColor, isWarningBillboard: stateData.IsWarning, referenceObject: structure, bgStyle: EBillboardBackgroundStyle.IconOutlineNoBg, backgroundColor: backgroundColor);
                    }
                    
            }
            else
                RemoveWarningStructureStateBillboard(stateType);
        }

        public void RemoveWarningStructureStateBillboard(PCStructureStateData.StructureState stateType)
        {
            // Removal is keyed on the state's icon, so it hides the information billboard that
            // RefreshWarningStructureStateBillboard created for the same state.
            WorldViewController.StatesDataManager.TryGetStateData(stateType, out var stateData);
            if (stateData.Icon)
            {
                RemoveBillboardWithTypeAndIcon(EBillboardType.Information, stateData.Icon);
            }
        }
        
        public void RemoveBillboardWithTypeAndIcon(EBillboardType type, Sprite icon)
        {
            // Hides the first billboard matching type and icon; with no match null is passed,
            // which HideBillboard ignores.
            HideBillboard(Billboards.FirstOrDefault(a => a.BillboardType == type && a.IconSprite == icon));
        }

        /// <summary>
        /// Disposes all contained billboards and clears memory tracks associated with this collection.
        /// </summary>
        public void Dispose()
        {
            // Each non-null billboard is disposed before the list is cleared, so the collection no
            // longer holds references to them.
            var billboards = Billboards;
            int billboardCount = billboards.Count;
            for (int index = 0; index < billboardCount; ++index)
            {
                var b = billboards[index];
                b?.Dispose();
            }

            billboards.Clear();
            _HaveSomeBillboards = false;
            ShouldUpdateTooltip = true;
        }

        /// <summary>
        /// Hides all root billboards in the collection.
        /// </summary>
        public void HideRoot()
        {
            // Hides root billboards directly, without the re-show of other root billboards that
            // HideBillboard does.
            var billboards = Billboards;
            int billboardCount = billboards.Count;
            for (int index = 0; index < billboardCount; ++index)
            {
                var b = billboards[index];
                if (b != null && b.BillboardType == EBillboardType.Root)
                {
                    b.Hide();
                    ShouldUpdateTooltip = true;
                }
            }
        }
        
        /// <summary>
        /// Root billboards whose icon is the given one stay as they are; every other root billboard
        /// is hidden.
        /// </summary>
        public void HideRootIfOtherIcon(Sprite icon)
        {
            var billboards = Billboards;
            int billboardCount = billboards.Count;
            for (int index = 0; index < billboardCount; ++index)
            {
                var b = billboards[index];
                if (b != null && b.BillboardType == EBillboardType.Root && b.IconSprite != icon)
                {
                    b.Hide();
                    ShouldUpdateTooltip = true;
                }
            }
        }

        /// <summary>
        /// Hides every non-null billboard directly and flags a tooltip update.
        /// </summary>
        public void HideAll()
        {
            var billboards = Billboards;
            int billboardCount = billboards.Count;
            for (int index = 0; index < billboardCount; ++index)
            {
                var b = billboards[index];
                if (b != null)
                {
                    b.Hide();
                    ShouldUpdateTooltip = true;
                }
            }
        }

        /// <summary>
        /// Copies the selection state onto each billboard in the list, visible or not.
        /// </summary>
        public void OnSelectionChanged(bool selected)
        {
            foreach (PCBillboardData billboard in Billboards)
                billboard.Selected = selected;
        }
    }
}
