/*
 * Shows a tribe's population, its idle count and, if wanted, one line for each citizen status
 * found in the tribe. SetupTribe fills the texts and subscribes to the tribe's count updates so
 * the total stays current. It then builds the status list through PCUIUtils.GameObjectPopulate,
 * calling SetupLabel for each status. OnHide removes the count subscription.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PC.Citizens;
using PC.Citizens.Needs;
using TMPro;
using UnityEngine;
using VM;
using Zenject;

namespace PC.UI
{
    public class PCUITooltipContentTribe : VMFixedTooltipContent
    {
        private Action ClearCallbacksAction;
        List<PCUIBasicLabel> StatusLabels = new List<PCUIBasicLabel>();

        [Inject] protected PCCitizenManager CitizenManager;

        
        
        [SerializeField] private TextMeshProUGUI PopulationTotalValue;
        [SerializeField] private TextMeshProUGUI PopulationSmallValue;
        [SerializeField] private RectTransform StatusListRoot;
        [SerializeField] private PCUIBasicLabel StatusLabelPrefab;

        private PCCitizenTribe Tribe;

        public void SetupTribe(PCCitizenTribe tribe, bool displayStatuses = true)
        {
            Tribe = tribe;
            var citizensManager = Tribe.TribeCitizensManager;
            PopulationTotalValue.SetText(Tribe.Citizens.Count.ToString());
            PopulationSmallValue.SetText("(" + citizensManager.GetIdleCitizens().Count + " idle)");

            // The handler is added without removing it first; OnHide holds the matching removal.
            citizensManager.CitizenCountUpdated += OnCitizenCountUpdatedtAction;

            if (!displayStatuses)
            {
                StatusListRoot.gameObject.SetActive(false);
                return;
            }

            // Statuses are gathered from all active tribes, then sorted and cut down to those that
            // at least one citizen of this tribe has. The list is hidden when none remain.
            Dictionary<PCCitizenStatusInstance, int> statuses =
                CitizenManager.GetCitizenStatusCountsInActiveTribesByStatus();
            if (statuses.Count == 0)
            {
                StatusListRoot.gameObject.SetActive(false);
                return;
            }

            List<PCCitizenStatusInstance> sortedAffects =
                CitizenManager.ConvertCitizenStatusInstancesToSortedList(statuses.Keys.ToList());
            sortedAffects.RemoveAll(status => 0 == citizensManager.GetTotalCitizensWithActiveStatus(status));
            if (0 == sortedAffects.Count)
            {
                StatusListRoot.gameObject.SetActive(false);
                return;
            }

            StatusListRoot.gameObject.SetActive(true);
            PCUIUtils.GameObjectPopulate(StatusLabelPrefab,
                StatusListRoot,
                sortedAffects,
                StatusLabels,
                SetupLabel);
        }

        private void SetupLabel(PCUIBasicLabel label, PCCitizenStatusInstance status)
        {
            int affectedCitizensCount = Tribe.TribeCitizensManager.GetTotalCitizensWithActiveStatus(status);
            String statusName = status.LocalizedName;
            // For a status named Sick, a count of 1 gives "1 Citizen is Sick" and a count of 3
            // gives "3 Citizens are Sick".
            String grammar = affectedCitizensCount == 1 ? " is" : "s are";
            String label_text = string.Format("{0} Citizen{1} {2}", affectedCitizensCount, grammar, statusName);
            label.SetTitle(label_text);
        }

        public void OnHide()
        {
            ClearCallbacksAction?.Invoke();
            // Skips unsubscribing when no tribe has been set.
            if (Tribe)
            {
                Tribe.TribeCitizensManager.CitizenCountUpdated -= OnCitizenCountUpdatedtAction;
            }
        }

        private void OnCitizenCountUpdatedtAction()
        {
            // Only the total is refreshed here; the idle count stays as SetupTribe wrote it.
            PopulationTotalValue.SetText(Tribe.TribeCitizensManager.GetTotalCitizensCount().ToString());
        }
    }
}
