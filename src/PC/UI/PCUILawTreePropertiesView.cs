/*
 * Shows the selected law's properties and keeps the tribe toggles in step with a list of already
 * selected tribes. Assigning the list flags a refresh, and the next LateUpdate sets each toggle on
 * exactly when its tribe is in the list.
 */
using PC.Citizens;
using PC.Laws;
using PC.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using VM.UI;

namespace PC.UI
{
    public class PCUILawTreePropertiesView : PCUIView
    {
        /// <summary>
        /// Assigning through this property, unlike writing the field directly, schedules
        /// RefreshToggles, so several assignments in one frame lead to a single refresh.
        /// </summary>
        public List<PCCitizenTribe> AlreadySelectedTribes { get => _AlreadySelectedTribes; set { _AlreadySelectedTribes = value; ForceRefresh = true; } }

        [SerializeField]
        PCLawManagerViewModel LawManagerViewModel = null;

        [SerializeField]
        PCLawViewModel LawViewModel = null;

        [SerializeField]
        RectTransform TribeTogglesParent = null;

        public List<PCCitizenTribe> _AlreadySelectedTribes = new List<PCCitizenTribe>();
        private bool ForceRefresh = false;

        void LateUpdate()
        {
            if (ForceRefresh)
            {
                ForceRefresh = false;

                RefreshToggles();
            }
        }

        public void Refresh()
        {
            LawManagerViewModel.Refresh();

            LawViewModel.Refresh();
        }

        public void ToggleShowState(bool active)
        {
            if (active)
            {
                Show();
            }
            else
            {
                Hide();
            }
        }

        public void RefreshToggles()
        {
            int i;

            List<VMMultiGraphicToggle> tribeToggles = TribeTogglesParent.GetComponentsInChildren<VMMultiGraphicToggle>().ToList();

            PCCitizenTribe tribe = null;
            for (i = 0; i < tribeToggles.Count; i++)
            {
                // A null or empty list switches every toggle off.
                if (AlreadySelectedTribes.IsNullOrEmpty())
                {
                    // isOnWithoutNotify changes the toggle without raising its value-changed
                    // callbacks.
                    tribeToggles[i].isOnWithoutNotify = false;
                    continue;
                }

                // Each toggle must carry a PCCitizenTribeViewModel beside it so that its tribe can
                // be read.
                tribe = tribeToggles[i].GetComponent<PCCitizenTribeViewModel>().Tribe;
                tribeToggles[i].isOnWithoutNotify = AlreadySelectedTribes.Contains(tribe);
            }
        }
    }
}
