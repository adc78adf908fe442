/*
 * Shows one emblem button per tribe that has citizens; clicking an emblem toggles that tribe in a
 * PCCitizenTribeFilter and rebuilds the row. Setup counts the qualifying tribes, reuses or clones
 * buttons from the Emblems pool, wires their clicks and queues one unsubscribe per emblem on
 * ClearCallbacksAction. Clear runs those queued unsubscribes before the next Setup. Refresh reruns
 * Setup with the stored filter and interactable flag.
 */
using PC.Citizens;
using PC.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Zenject;

namespace PC.UI
{
    public class PCUICitizenTribeIdeologyEmblemsView : PCUIView
    {
        [Inject]
        private PCCitizenManager CitizenManager;

        [SerializeField]
        public RectTransform Root;
        [SerializeField]
        public PCUIBasicLabel HeaderLabel;
        [SerializeField]
        public PCUICitizenTribeIdeologyEmblemButton EmblemButton;
        [HideInInspector]
        public List<PCUICitizenTribeIdeologyEmblemButton> Emblems;

        public Action ClearCallbacksAction;
        protected int TotalEmblemsCount = 0;

        private PCCitizenTribeFilter CitizenTribeFilter;
        private IWorkforceProvider WorkforceProvider;
        private bool Interactable = false;

        /// <summary>
        /// Adds the EmblemButton template to the pool if it is absent, so the template serves as an
        /// emblem itself, not only as a source for clones.
        /// </summary>
        public void Clear()
        {
            CitizenTribeFilter = null;
            Interactable = false;
            TotalEmblemsCount = 0;
            ClearCallbacks();

            if(!Emblems.Contains(EmblemButton)) {
                Emblems.Add(EmblemButton);
            }
        }

        public void ClearCallbacks()
        {
            ClearCallbacksAction?.Invoke();
        }

        public void Setup(PCCitizenTribeFilter citizenTribeFilter, bool interactable = true)
        {
            Clear();

            CitizenTribeFilter = citizenTribeFilter;
            Interactable = interactable;
            // Only tribes with at least one citizen get an emblem: 5 tribes of which 2 are empty
            // give 3 emblems.
            TotalEmblemsCount = CitizenManager.GetTribes().Count(tribe => tribe.Citizens.Count > 0);

            int i = 0;
            for(; i < TotalEmblemsCount; i++) {
                PCUICitizenTribeIdeologyEmblemButton emblem = null;
                if(i >= Emblems.Count) {
                    emblem = Factory.Create(EmblemButton, Root);
                    Emblems.Add(emblem);
                } else {
                    emblem = Emblems[i];
                }
                emblem.Initialize();
                // Removing before adding keeps a single click handler on a reused emblem.
                emblem.ClickAction -= OnEmblemClick;
                emblem.ClickAction += OnEmblemClick;
                emblem.gameObject.SetActive(true);
                emblem.SetInteractable(interactable);

                // Each emblem queues its own unsubscribe. All of them run in one invocation,
                // because the invocation list is fixed when it is called, and nulling the field
                // stops them from running again.
                ClearCallbacksAction += delegate {
                    emblem.ClickAction -= OnEmblemClick;
                    ClearCallbacksAction = null;
                };
            }

            Deactivate(Emblems, i);

            HeaderLabel.SetTitle("Tribes").SetValueActive(false).SetIconActive(false);
        }

        public void Setup(IWorkforceProvider workforceProvider, PCCitizenTribeFilter citizenTribeFilter, bool interactable = true)
        {
            Setup(citizenTribeFilter, interactable);

            HeaderLabel.SetTitle("Tribes").SetValueActive(false).SetIconActive(false);
        }

        private void RefreshEmblems(IWorkforceProvider workforceProvider = null)
        {
            if(workforceProvider != null) {
                WorkforceProvider = workforceProvider;
            }

            int i = 0;
            foreach(var tribe in CitizenManager.GetTribes()) {
                if(tribe.Citizens.Count == 0) {
                    continue;
                }
                Emblems[i].SetTooltip(WorkforceProvider);
                ++i;
            }
        }

        private void OnEmblemClick(PCUICitizenTribeIdeologyEmblemButton emblem)
        {
            CitizenTribeFilter.ToggleTribeAllow(emblem.GetTribeEmblem().GetTribe);
            // Rebuilding after every toggle re-counts the tribes and resets all emblems.
            Refresh();
        }

        public void Refresh()
        {
            // Skipped while the view is inactive in the hierarchy, so an inactive view keeps its
            // old emblems until the next Setup.
            if (gameObject.activeInHierarchy) {
                Setup(WorkforceProvider, CitizenTribeFilter, Interactable);
            }
        }
    }
}
