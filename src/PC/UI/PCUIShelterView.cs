/*
 * Shows a building's accommodated citizens in a read-only slot row: total slots set the length,
 * and the accommodated count sets how many slots lead unlocked. The view stores the holder,
 * subscribes to its accommodation change event and rebuilds through Refresh on each change.
 */
using PC.Buildings;
using PC.PCInput;
using System;
using UnityEngine;

namespace PC.UI
{
    public class PCUIShelterView : PCUIBuildingCitizenHolderView
    {
        [HideInInspector]
        public PCBuildingFunctionModuleCitizensHolder CitizenHolderModel;

        [SerializeField]
        public PCUIBasicLabel CitizensLabel;

        /// <summary>
        /// Both arguments are optional: a null holder reuses the stored one, and false is returned
        /// only when no holder has ever been given.
        /// </summary>
        public bool Setup(PCBuildingFunctionModuleCitizensHolder holder = null, PCBuildingInstance buildingInstance = null)
        {
            if(holder) {
                CitizenHolderModel = holder;
            }

            if(CitizenHolderModel == null) {
                return false;
            }

            Show();

            // isInteractable is false, so slots get no lock or hover events; the delegate runs
            // after the base Clear, so the cleanup it registers survives.
            Setup(CitizenHolderModel.TotalSlots, CitizenHolderModel.AccommodatedCitizens.Count, delegate {
                CitizenHolderModel.EventAccommodatedCitizensValueChanged -= Refresh;
                CitizenHolderModel.EventAccommodatedCitizensValueChanged += Refresh;

                EventClearCallbacks += UnsubscribeFromCitizensHolder;
            }, "Residents", false);

            CitizensLabel.SetTitle("Citizens");
            SetCitizens(CitizenHolderModel.AccommodatedCitizens, buildingInstance);

            return true;
        }

        private void UnsubscribeFromCitizensHolder()
        {
            EventClearCallbacks -= UnsubscribeFromCitizensHolder;
            CitizenHolderModel.EventAccommodatedCitizensValueChanged -= Refresh;
        }

        private void Refresh(PCBuildingFunctionModuleCitizensHolder citizenHolder)
        {
            Refresh();
        }

        /// <summary>
        /// Rebuilds with the stored holder and no building instance, so the slots are refilled with
        /// a null building.
        /// </summary>
        public override void Refresh(Citizens.PCCitizen citizen = null)
        {
            base.Refresh(citizen);
            if (gameObject.activeInHierarchy) {
                ClearCallbacks();
                Setup();
            }
        }
    }
}
