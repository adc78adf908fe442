/*
 * Root billboard that draws a structure's state with an outer ring or a horizontal progress bar,
 * two inner fillers, a spinning rotator, an optional bottom label and a priority icon. Setup
 * decides which image serves as the outer filler and which background is active. Refresh pushes
 * the values stored in the data. OnLateUpdate recomputes the fillers every frame from the parent
 * billboard handler, but only when the data has no outer-filler change delegate: it uses
 * production-cycle progress and supply in the default view, and workforce productivity in the
 * building-priority view. Clear zeroes the fillers and the rotator so a pooled instance starts
 * clean.
 */
using System;
using PC.Buildings;
using PC.Citizens;
using PC.WorldView;
using UnityEngine;
using UnityEngine.UI;
using VM;
using Zenject;

namespace PC.UI
{
    public class PCUIRootBillboard : PCUIBillboard
    {
        public Image RotatorImage;
        public Image InnerFiller;
        public Image SecondaryInnerFiller;
        public Image HorizontalProgressFillerImage;
        public Image OuterFillerImage;
        public Image OuterFillerBackground;
        public GameObject HorizontalProgressFillerGO;
        public GameObject OuterFillerGO;
        public GameObject PriorityIconGO;
        
        [Inject]
        [SerializeField] protected PCCitizenScheduleManager ScheduleManager;
        public PCUIBasicLabel BottomArea;
        public RectTransform LayoutHelper;

        /// <summary>
        /// Points to either HorizontalProgressFillerImage or OuterFillerImage, depending on the
        /// data given to Setup. Every outer-filler update writes to this image, so it must be set
        /// before Clear or any update runs.
        /// </summary>
        public Image OuterFiller;
        /// <summary>
        /// Taken from the data in Setup; when set, it supplies the outer value each frame, ahead of
        /// any production-cycle logic.
        /// </summary>
        private Func<float> OuterFillerFunc;

        private Action<float> OuterFillerActionRef;
        private Action<float> InnerFillerActionRef;
        private Action<float> SecondaryInnerFillerActionRef;
        private static Color BreakTimeColor = new(0.08627451f, 0.627451f, 0.4392157f);

        /// <summary>
        /// These views are resolved only when Value is first read, which here happens in
        /// OnLateUpdate, RefreshTooltip-related checks and the priority-icon line.
        /// </summary>
        [Inject(Id = EViewType.Default)] private LazyInject<IView> DefaultView;
        [Inject(Id = EViewType.BuildingPriority)] private LazyInject<IView> BuildingPriorityView;
        
        public PCRootBillboardData RootBillboardData => BillboardData as PCRootBillboardData;

        public override void Clear()
        {
            base.Clear();

            //pool
            RotatorImage.rectTransform.localRotation = Quaternion.identity;
            // Fillers return to empty so that a reused instance does not show the previous
            // structure's progress.
            OnUpdateOuterFiller(0);
            OnUpdateInnerFiller(0);
            OnUpdateSecondaryInnerFiller(0);

            // Cleared so the next data cannot inherit the previous data's fill function.
            OuterFillerFunc = null;
            if (OuterFillerActionRef != null)
            {
                OuterFillerActionRef -= OnUpdateOuterFiller;
            }
            if (InnerFillerActionRef != null)
            {
                InnerFillerActionRef -= OnUpdateInnerFiller;
            }
            if (SecondaryInnerFillerActionRef != null)
            {
                SecondaryInnerFillerActionRef -= OnUpdateSecondaryInnerFiller;
            }

            //hides bottom area
            if (BottomArea)
            {
                // Hidden again here; Refresh and OnLateUpdate show it once a label is present.
                BottomArea.gameObject.SetActive(false);
            }
        }

        public override void Setup(PCBillboardData rootBillboardData)
        {
            if (RootBillboardData == rootBillboardData)
            {
                // Same value as before, do nothing;
                return;
            }
            
            base.Setup(rootBillboardData);

            // Disabled on every new setup because RefreshTooltip fills the content only on the
            // switch from disabled to enabled, so the new data's texts do get applied.
            if (Tooltip)
            {
                Tooltip.enabled = false;
            }
            
            var data = RootBillboardData;
            if (data != null)
            {
                if (data.OuterFillerChangeActionRef != null)
                {
                    OuterFillerActionRef = data.OuterFillerChangeActionRef;
                    OuterFillerActionRef += OnUpdateOuterFiller;
                }

                if (data.InnerFillerChangeActionRef != null)
                {
                    InnerFillerActionRef = data.InnerFillerChangeActionRef;
                    InnerFillerActionRef += OnUpdateInnerFiller;
                }

                if (data.SecondaryInnerFillerChangeActionRef != null)
                {
                    SecondaryInnerFillerActionRef = data.SecondaryInnerFillerChangeActionRef;
                    SecondaryInnerFillerActionRef += OnUpdateSecondaryInnerFiller;
                }

                OuterFillerFunc = data.OuterFillerFunc;

                // With the horizontal option, all outer-filler writes go to the progress bar
                // instead of the ring image.
                OuterFiller = data.EnableHorizontalFiller ? HorizontalProgressFillerImage : OuterFillerImage;

                HorizontalProgressFillerGO.SetActive(data.EnableHorizontalFiller);

                // The ring replaces the default background, and MainBackground is pointed at the
                // ring's own background. Later code that reads MainBackground, such as the alpha
                // check in OnLateUpdate, then sees that image.
                if (data.EnableOuterFiller)
                {
                    DefaultBackgroundGO.SetActive(false);
                    OuterFillerGO.SetActive(true);
                    MainBackground = OuterFillerBackground;
                }
                else
                {
                    OuterFillerGO.SetActive(false);
                }

                // The outer filler starts empty until Refresh or OnLateUpdate supplies a value.
                OnUpdateOuterFiller(0);
            }
        }

        public override bool Refresh(bool force = false)
        {
            if (base.Refresh(force))
            {
                // Runs only when base.Refresh returns true, and then applies the stored outer,
                // inner and secondary values and the bottom label.
                OnUpdateOuterFiller(RootBillboardData.OuterFillerValue);
                
                //Update labels
                if (RootBillboardData.BottomLabel.IsNullOrEmpty())
                {
                    BottomArea.gameObject.SetActive(false);
                }
                else
                {
                    // The text is compared first, so an unchanged label is not set again.
                    if (!BottomArea.GetValue.text.Equals(RootBillboardData.BottomLabel))
                    {
                        BottomArea.SetValue(RootBillboardData.BottomLabel);
                    }
                    BottomArea.gameObject.SetActive(true);
                }

                // Spacing is computed after the bottom area's visibility is settled, because
                // AdjustLayoutSpacing checks whether that area is active.
                AdjustLayoutSpacing();
                
                OnUpdateInnerFiller(RootBillboardData.InnerFillerValue);
                OnUpdateSecondaryInnerFiller(RootBillboardData.SecondaryInnerFillerValue);
                
                return true;
            }

            return false;
        }

        protected override void RefreshTooltip()
        {
            base.RefreshTooltip();

            if (Tooltip && RootBillboardData != null)
            {
                if (RootBillboardData.IsTooltipEnabled)
                {
                    if (Tooltip.enabled == false)
                    {
                        Tooltip.enabled = true;
                        Tooltip.Content<VMDescriptiveTooltipContent>()
                            .Setup(RootBillboardData.TooltipTitle, RootBillboardData.TooltipAdditionalInfo, RootBillboardData.TooltipHeader, RootBillboardData.TooltipDescription);
                    }
                }
                else
                {
                    Tooltip.enabled = false;
                }
            }
        }

        private void AdjustLayoutSpacing()
        {
            // The first matching case sets the height and the width is kept: 80 for the ring, 65
            // for the default background, 60 when the label is shown, 55 for a bottom label with
            // the horizontal bar, otherwise 45.
            if(RootBillboardData.EnableOuterFiller)
            {
                LayoutHelper.sizeDelta = new Vector2(LayoutHelper.rect.width, 80);
            }
            else if (RootBillboardData.EnableDefaultBackground)
            {
                LayoutHelper.sizeDelta = new Vector2(LayoutHelper.rect.width, 65);
            }
            else if (Label.isActiveAndEnabled)
            {
                LayoutHelper.sizeDelta = new Vector2(LayoutHelper.rect.width, 60);
            }
            else if (BottomArea.isActiveAndEnabled && HorizontalProgressFillerGO.activeSelf)
            {
                LayoutHelper.sizeDelta = new Vector2(LayoutHelper.rect.width, 55);
            }
            else
            {
                LayoutHelper.sizeDelta = new Vector2(LayoutHelper.rect.width, 45);
            }
        }
        
        protected override void OnLateUpdate()
        {
            base.OnLateUpdate();

            var rootBillboardData = RootBillboardData;

            // Per-frame values are computed only when the data has no outer-filler change
            // delegate; otherwise this block is skipped and only the rotator below is updated.
            if (rootBillboardData != null && rootBillboardData.OuterFillerChangeActionRef == null)
            {
                // The secondary filler is reset every frame; only the building-priority branch
                // sets it to something other than 0.
                OnUpdateSecondaryInnerFiller(0);
                
                PCProductionCycle productionCycle = null;
                
                // With outer-line updates turned off, the outer filler is shown full. The branches
                // after it are tried in order: fill function, production cycle in the default
                // view, building-priority view, then the stored value.
                if (!RootBillboardData.UpdateOuterLine)
                {
                    OnUpdateOuterFiller(1);
                }
                else if (OuterFillerFunc != null)
                {
                    OnUpdateOuterFiller(OuterFillerFunc());
                }
                else if (ParentBillboardHandler.VisibleObjectInstanceToFollow != null && DefaultView.Value.IsActiveView() && ParentBillboardHandler.HasProductionCycle())
                {
                    productionCycle = ParentBillboardHandler.GetVisibleProductionCycle();
                    // && binds tighter than ||, so the outer filler empties when there is no
                    // cycle, or when the background is fully transparent and no icon sprite is
                    // set.
                    if (productionCycle == null || MainBackground.color.a <= 0f && Icon.sprite == null)
                    {
                        OnUpdateOuterFiller(0);
                    }
                    // Necessary to handle production cycle -> billboard visibility
                    // when parent billboard isn't visible but production cycle is.
                    else if (productionCycle.IsRunning())
                    {
                        // Outside the "Phase_Work" phase, progress is shown even for cycles whose
                        // progress is hidden, and the inner filler is filled only when progress is
                        // not hidden. In the work phase, hidden progress empties the outer filler.
                        if (!ScheduleManager.Phase.Equals("Phase_Work"))
                        {
                            var value = productionCycle.GetProgress();
                            OnUpdateOuterFiller(value);

                            if (!productionCycle.IsProgressHidden())
                            {
                                OnUpdateInnerFiller(1);
                            }
                        }
                        else if (productionCycle.IsProgressHidden())
                        {
                            OnUpdateOuterFiller(0);
                        }
                        else
                        {
                            var value = productionCycle.GetProgress();
                            OnUpdateOuterFiller(value);
                            OnUpdateInnerFiller(1);
                        }
                    }
                    else
                    {
                        // For a cycle that is not running, a construction cycle shows its material
                        // supply fraction in the inner filler. A finished deconstruction, or one
                        // whose target is gone, fills the outer filler. Any other content leaves
                        // both fillers as they were.
                        var content = ParentBillboardHandler.GetStructureContent();
                        var supplyFullfilled = 0f;
                        if (content != null)
                        {
                            if (content is PCConstructionCommand construction)
                            {
                                if (construction is PCConstructionProductionCycleCommand prodCycle)
                                {
                                    supplyFullfilled = content.GetStructureInstance().GetSupplyManager().GetSupplyFullfillAsPercentage(construction.GetMaterials());
                                    OnUpdateInnerFiller(supplyFullfilled);
                                }
                            }
                            else
                            {
                                if (content is PCDeconstructionProductionCycleCommand deconstruction
                                    && (deconstruction.IsDeconstructionFinished() || deconstruction.GetInstanceToDeconstruct() == null))
                                {
                                    supplyFullfilled = 1;
                                    OnUpdateOuterFiller(supplyFullfilled);
                                }
                            }
                        }
                    }
                }
                else if (BuildingPriorityView.Value.IsActiveView())
                {
                    var content = ParentBillboardHandler.GetStructureContent();
                    var workforceFullfilled = 0f;
                    if (content != null)
                    {
                        float secondWorkforceModifier = 1;
                        if (content is PCConstructionCommand construction)
                        {
                            if (construction is PCConstructionProductionCycleCommand prodCycle)
                            {
                                // Productivity is divided by 100, so a productivity of 150 gives
                                // 1.5.
                                workforceFullfilled = prodCycle.GetPrimaryWorkforce().GetProductivity() / 100f;
                            }
                        }
                        else
                        {
                            if (content is PCBuildingInstance buildingInstance)
                            {
                                // A building instance counts only when it has no workforce slots
                                // and has a primary workforce, which is tested with Unity object
                                // truthiness.
                                if (buildingInstance.GetWorkforceSlots() <= 0 && buildingInstance.GetPrimaryWorkforce())
                                {
                                    workforceFullfilled = buildingInstance.GetPrimaryWorkforce().GetProductivity() / 100f;
                                }
                            }
                            else if (content is PCDeconstructionCommand deconstruction && deconstruction is PCDeconstructionProductionCycleCommand dec)
                            {
                                workforceFullfilled = dec.GetPrimaryWorkforce().GetProductivity() / 100f;
                                // For deconstruction, the inner filler is emptied instead of
                                // filled.
                                secondWorkforceModifier = 0;
                            }
                        }

                        // For example, 1.5 gives an outer value of 1 and a secondary value of 0.5;
                        // 0.6 gives 0 and 0; 0, such as content with no workforce, gives an outer
                        // value of 1. The inner filler is 1 except for deconstruction.
                        OnUpdateOuterFiller(workforceFullfilled == 0 || workforceFullfilled >= 1 ? 1 : 0);
                        OnUpdateInnerFiller(secondWorkforceModifier);
                        OnUpdateSecondaryInnerFiller(workforceFullfilled > 1 ? workforceFullfilled - 1 : 0);
                    }
                }
                else
                {
                    // With no live source available, the value stored in the data is used.
                    OnUpdateOuterFiller(rootBillboardData.OuterFillerValue);
                }
                // The priority icon appears only in the default view, and only when the handler
                // reports a very high priority.
                PriorityIconGO.SetActive(DefaultView.Value.IsActiveView() && ParentBillboardHandler.HasVisibleVeryHighPriority());
                

                if (rootBillboardData.BottomLabel.IsNullOrEmpty())
                {
                    BottomArea.gameObject.TrySetActive(false);
                }
                else
                {
                    if (!BottomArea.GetValue.text.Equals(rootBillboardData.BottomLabel))
                    {
                        BottomArea.SetValue(rootBillboardData.BottomLabel);
                    }
                    BottomArea.gameObject.TrySetActive(true);
                }
            }

            // The rotator turns only while it is visible and active. Because the angle about z is
            // negative, it turns clockwise at RotatorSpeed degrees per second.
            if (RotatorImage.color.a > 0 && RotatorImage.gameObject.activeSelf)
            {
                RotatorImage.transform.Rotate(new Vector3(0, 0, 1), -Time.deltaTime * RotatorSpeed);
            }
        }

        private void OnUpdateOuterFiller(float value)
        {
            // Writes only when the value changes, so an unchanged frame does not touch the image.
            if (OuterFiller.fillAmount != value)
            {
                OuterFiller.fillAmount = value;
            }
        }

        private void OnUpdateInnerFillerReversed(float value)
        {
            if (InnerFiller.fillOrigin != 1)
            {
                InnerFiller.fillOrigin = 1;
            }
            var reversed = 1 - value;
            if (InnerFiller.fillAmount != reversed)
            {
                InnerFiller.fillAmount = reversed;
            }
        }

        private void OnUpdateInnerFiller(float value)
        {
            // The fill origin is forced back to 0 before writing, so the inner filler always fills
            // from its default side here.
            if (InnerFiller.fillOrigin != 0)
            {
                InnerFiller.fillOrigin = 0;
            }

            if (InnerFiller.fillAmount != value)
            {
                InnerFiller.fillAmount = value;
            }
        }

        private void OnUpdateSecondaryInnerFiller(float value)
        {
            if (SecondaryInnerFiller.fillAmount != value)
            {
                SecondaryInnerFiller.fillAmount = value;
            }
        }
    }
}
