/*
 * Information billboard that adds a tinted common background and a tooltip to the base billboard.
 * Setup moves the tooltip-refresh handler from the old data to the new data and uses a red main
 * background for warning data. It also hides the common background when the data asks for a square
 * or default background, and then picks the tooltip content: a deposit-group panel when the
 * referenced object is a deposit group, otherwise the descriptive default. Refresh events and
 * Clear depend on the subscription that Setup has moved.
 */
using PC.WorldView;
using Sirenix.Utilities;
using UnityEngine;
using UnityEngine.UI;
using VM;
using PC.Buildings;

namespace PC.UI
{
    public class PCUIInformationBillboard : PCUIBillboard
    {
        [SerializeField] private PCUITooltipContentDepositGroup DepositGroupTooltipPrefab;
        [SerializeField] private VMFixedTooltipContent DefaultTooltipPrefab;

        public Image CommonInformationBackground;
        /// <summary>
        /// Captured in Initialize so that Setup can restore it, which means Initialize must run
        /// before Setup.
        /// </summary>
        private Color CommonInformationBackgroundDefaultColor;

        public PCInformationBillboardData InformationBillboardData => BillboardData as PCInformationBillboardData;

        public override void Initialize()
        {
            base.Initialize();

            CommonInformationBackgroundDefaultColor = CommonInformationBackground.color;
        }

        public override void Setup(PCBillboardData informationBillboardData)
        {
            // Returning early on the same data keeps its tooltip refresh subscription.
            if (InformationBillboardData == informationBillboardData)
            {
                // Same value as before, do nothing;
                return;
            }
            // The handler is removed from the previous data before base.Setup replaces
            // BillboardData, so the old data no longer refreshes this tooltip.
            if (InformationBillboardData != null)
            {
                InformationBillboardData.EventRefreshBillboardTooltip -= RefreshStructureStateTooltipContent;
            }

            base.Setup(informationBillboardData);
            if (InformationBillboardData != null)
            {
                //set main background color
                SetupMainBackgroundColor(((PCInformationBillboardData)informationBillboardData).IsWarningBillboard ? Color.red : MainBackground.color);

                //set common informationbillboard background
                if (informationBillboardData.EnableSquareBackground || informationBillboardData.EnableDefaultBackground)
                {
                    // Fully transparent, so only the square or default background shows.
                    CommonInformationBackground.color = new Color(0, 0, 0, 0);
                }
                else
                {
                    CommonInformationBackground.color = CommonInformationBackgroundDefaultColor;
                }

                //setup refresh event
                InformationBillboardData.EventRefreshBillboardTooltip -= RefreshStructureStateTooltipContent;
                // Removing before adding keeps the handler attached only once, even if it is
                // already present.
                InformationBillboardData.EventRefreshBillboardTooltip += RefreshStructureStateTooltipContent;
            }

            var tooltip = gameObject.GetComponent<VMFixedTooltip>();
            if (tooltip)
            {
                // Uses Unity object truthiness. The first Setup stores the tooltip's original
                // content prefab, so the default can be put back after the deposit-group prefab
                // has been used.
                if (DefaultTooltipPrefab == false)
                {
                    DefaultTooltipPrefab = tooltip.GetContentPrefab();
                }
                
                if(informationBillboardData != null)
                {
                    if (informationBillboardData.IsTooltipEnabled)
                    {
                        tooltip.enabled = true;

                        // The type test already excludes null; the deposit-group panel is used
                        // only when its prefab is assigned.
                        if (BillboardData.ReferenceObject != null && BillboardData.ReferenceObject is PCDepositGroup && DepositGroupTooltipPrefab != null)
                        {
                            //Show unique billboard tooltip
                            tooltip.SetContentPrefab(DepositGroupTooltipPrefab);
                            var groupTooltipContent = tooltip.Content<PCUITooltipContentDepositGroup>();
                            if (groupTooltipContent == false)
                            {
                                Debug.LogError($"{tooltip} has no PCUITooltipContentDepositGroup!");
                                // Returns with the tooltip enabled but its content not filled.
                                return;
                            }

                            // The panel is set up from the deposit group itself, not from the
                            // data's tooltip texts.
                            groupTooltipContent.Setup((IDepositGroup)BillboardData.ReferenceObject);
                        }
                        else
                        {
                            //Show default billboard tooltip
                            tooltip.SetContentPrefab(DefaultTooltipPrefab);
                            // The default tooltip shows the four text fields taken from the data.
                            var tooltipContent = tooltip.Content<VMDescriptiveTooltipContent>();
                            if (tooltipContent == false)
                            {
                                Debug.LogError($"{tooltip} has no VMDescriptiveTooltipContent!");
                                return;
                            }
                            tooltipContent.Setup(informationBillboardData.TooltipTitle, informationBillboardData.TooltipAdditionalInfo, informationBillboardData.TooltipHeader, informationBillboardData.TooltipDescription);
                        }
                    }
                    else
                    {
                        // When the data is null, none of this block runs and the tooltip keeps its
                        // previous enabled state.
                        tooltip.enabled = false;
                    }
                }
            }
        }

        /// <summary>
        /// Runs when the data raises its refresh event; it rewrites the descriptive content from
        /// the current data's tooltip texts, and only while the tooltip is enabled in the data.
        /// </summary>
        public void RefreshStructureStateTooltipContent()
        {
            var tooltip = gameObject.GetComponent<VMFixedTooltip>();
            if (tooltip && InformationBillboardData != null && InformationBillboardData.IsTooltipEnabled)
            {
                var tooltipContent = tooltip.Content<VMDescriptiveTooltipContent>();
                if (tooltipContent == false)
                {
                    Debug.LogError($"{tooltip} has no VMDescriptiveTooltipContent!");
                    return;
                }
                tooltipContent.Setup(InformationBillboardData.TooltipTitle, InformationBillboardData.TooltipAdditionalInfo, InformationBillboardData.TooltipHeader, InformationBillboardData.TooltipDescription);
            }
        }
        
        public override bool Refresh(bool force = false)
        {
            if (base.Refresh(force))
            {
                return true;
            }

            return false;
        }

        public override void Clear()
        {
            base.Clear();

            // Unsubscribes from whatever data is still assigned after base.Clear has run.
            if (InformationBillboardData != null)
            {
                InformationBillboardData.EventRefreshBillboardTooltip -= RefreshStructureStateTooltipContent;
            }
        }
    }
}
