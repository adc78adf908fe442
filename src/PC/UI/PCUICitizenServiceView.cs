/*
 * Lists the citizens that use a building's service slots as clients. Set stores the view model and
 * calls Setup, which passes the slot count and active users to the base holder, fills the
 * capacity-trait labels and hooks slot and capacity events. Those events rebuild the whole view
 * through Refresh while it is active in the hierarchy. The handlers are detached through
 * OnClearCallbacks and on disable.
 */
using DG.Tweening;
using PC.Citizens;
using PC.ViewModels;
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using VM.MVVM;

namespace PC.UI
{
    public class PCUICitizenServiceView :  PCUIBuildingCitizenHolderView,IView<PCBuildingInstanceViewModel>
    {
        [SerializeField] private PCBuildingInstance			BuildingInstance;
        [SerializeField] private PCBuildingInstanceViewModel Model;
        [SerializeField] private PCUITraitLabel				TraitsLabels;

        /// <summary>
        /// Cached only in Set, so the layout rebuild in OnTraitModifyBuildingServiceCapacity
        /// depends on Set having run first.
        /// </summary>
        private RectTransform RctTransform;
        public void Set(PCBuildingInstanceViewModel viewModel)
        {
            if (!RctTransform)
            {
                RctTransform = (RectTransform)transform;
            }

            Model = viewModel;
            Setup(Model.BuildingInstance);
        }
        
        /// <summary>
        /// Reads Model for the trait labels, so Model must already be set. A null building clears
        /// the callbacks and returns false without showing the view.
        /// </summary>
        public bool Setup(PCBuildingInstance buildingInstance = default)
        {
            ClearCallbacks();

            BuildingInstance = buildingInstance;
            if (!BuildingInstance)
            {
                return false;
            }

            // The lambda unsubscribes before it subscribes, so running it again on each rebuild
            // keeps one subscription per event.
            Setup(BuildingInstance.GetUsageSlots().SlotsCount,BuildingInstance.GetUsageSlots().ActiveUsers.Count,()=>    
            {
                BuildingInstance.GetUsageSlots().EventUserAddedAsActive-= Refresh;
                BuildingInstance.GetUsageSlots().EventUserAddedAsActive+= Refresh;
                
                BuildingInstance.GetUsageSlots().EventUserRemoved	   -= Refresh;
                BuildingInstance.GetUsageSlots().EventUserRemoved	   += Refresh;
                
                BuildingInstance.UsageSlotsChanged				   -= OnTraitModifyBuildingServiceCapacity;
                BuildingInstance.UsageSlotsChanged				   += OnTraitModifyBuildingServiceCapacity;
            },"Clients");
            
            SetCitizens(BuildingInstance.GetUsageSlots().ActiveUsers, BuildingInstance);
            TraitsLabels.Set(Model.ActiveModifyBuildingServiceCapacityTraits);
            // Hooks OnClearCallbacks to the base EventClearCallbacks so that the slot and capacity
            // handlers above are detached too.
            EventClearCallbacks += OnClearCallbacks;
            Show();
            
            return true;
        }

        /// <summary>
        /// Ignored while the view is hidden. Otherwise the view is rebuilt and its layout rebuilt
        /// at once, because a capacity change can change the number of entries.
        /// </summary>
        private void OnTraitModifyBuildingServiceCapacity(int usageSlots)
        {
            if (!gameObject.activeInHierarchy)
            {
                return;
            }
            
            Refresh(null,null);
            LayoutRebuilder.ForceRebuildLayoutImmediate(RctTransform);
        }

        /// <summary>
        /// Both arguments are ignored; any slot change leads to a full ClearCallbacks and Setup
        /// while the view is active.
        /// </summary>
        public void Refresh(PCStructureContentUsageSlots _1,PCCitizen _2)
        {
            if (gameObject.activeInHierarchy)
            {
                ClearCallbacks();
                Setup(BuildingInstance);
            }
        }

        public override bool CanShowCitizenButtonTooltip()
        {
            return false;
        }

        /// <summary>
        /// On place means an active user of the slots; IsIncoming checks the separate incoming set.
        /// </summary>
        protected override bool IsOnPlace(PCCitizen citizen)
        {
            return BuildingInstance.GetUsageSlots().ContainsActiveUser(citizen);
        }

        protected override bool IsIncoming(PCCitizen citizen)
        {
            return BuildingInstance.GetUsageSlots().ContainsIncomingUser(citizen);
        }

        private void OnClearCallbacks()
        {
            if (BuildingInstance)
            {
                BuildingInstance.GetUsageSlots().EventUserAddedAsActive -= Refresh;
                BuildingInstance.GetUsageSlots().EventUserRemoved       -= Refresh;
                BuildingInstance.UsageSlotsChanged                      -= OnTraitModifyBuildingServiceCapacity;
            }
        }

        /// <summary>
        /// Detaches the building handlers before the base disable logic runs.
        /// </summary>
        protected override void OnDisable()
        {
            OnClearCallbacks();

            base.OnDisable();
        }
    }
}
