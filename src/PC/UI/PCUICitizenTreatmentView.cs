/*
 * Lists a treatment building's patients from its usage slots and rebuilds the view on user add and
 * remove events while it is active, following the same Setup, Refresh and clear cycle as the
 * service view but without capacity traits.
 */
using PC.Citizens;
using System.Linq;
using TMPro;
using UnityEngine;
using Junkhive.Audio;
using PC.ViewModels;
using VM.MVVM;

namespace PC.UI
{
    public class PCUICitizenTreatmentView : PCUIBuildingCitizenHolderView
    {
        [SerializeField] private PCBuildingInstance BuildingInstance;
        [SerializeField] public  PCUIBasicLabel     CitizensLabel;

        /// <summary>
        /// Dereferences the building without a check, so it needs a non-null instance; it always
        /// returns true.
        /// </summary>
        public bool Setup(PCBuildingInstance buildingInstance = default)
        {
            ClearCallbacks();

            BuildingInstance = buildingInstance;
            Setup(BuildingInstance.GetUsageSlots().SlotsCount,BuildingInstance.GetUsageSlots().ActiveUsers.Count,()           => 
            {
                BuildingInstance.GetUsageSlots().EventUserAddedAsActive -= Refresh;
                BuildingInstance.GetUsageSlots().EventUserAddedAsActive += Refresh;

                BuildingInstance.GetUsageSlots().EventUserRemoved	    -= Refresh;
                BuildingInstance.GetUsageSlots().EventUserRemoved	    += Refresh;
            },"Patients");
            
            SetCitizens(BuildingInstance.GetUsageSlots().ActiveUsers, BuildingInstance);
            CitizensLabel.SetTitle("Patients");
            EventClearCallbacks += OnClearCallbacks;
            
            Show();
            
            return true;
        }
        
        /// <summary>
        /// Arguments are ignored; a rebuild happens only while the view is active in the hierarchy.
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

        protected override bool IsOnPlace(PCCitizen citizen)
        {
            return BuildingInstance.GetUsageSlots().ContainsActiveUser(citizen);
        }

        protected override bool IsIncoming(PCCitizen citizen)
        {
            return BuildingInstance.GetUsageSlots().ContainsIncomingUser(citizen);
        }
        /// <summary>
        /// Null-checked because no building may have been set yet.
        /// </summary>
        private void OnClearCallbacks()
        {
            if (BuildingInstance)
            {
                BuildingInstance.GetUsageSlots().EventUserAddedAsActive -= Refresh;
                BuildingInstance.GetUsageSlots().EventUserRemoved       -= Refresh;
            }
        }
    }
}
