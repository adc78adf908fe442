/*
 * Shows a building workforce's skill rows along with its fill and clear buttons, configured either
 * by the MVVM Set call or directly through Setup. Setup keeps a pool of row views: it reuses rows
 * by index and clones the SkillRow template when there are more slots than rows. The view is shown
 * only when the workforce has slots. The fill and clear buttons forward to every pooled row.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using VM.MVVM;

namespace PC.UI
{
    using System.Collections.Generic;
    using PC;
    using PC.Citizens;
    using PC.ViewModels;

    public class PCUIWorkforceView : PCUIView, IView<PCBuildingWorkforceViewModel>
    {
        /// <summary>
        /// Stored by Setup in WorkforceTypeView; Set always passes Workers.
        /// </summary>
        public enum WorkforceType
        {
            Builders,
            Porters,
            Scavengers,
            Workers
        }

        [SerializeField] private bool Interactable;

        [SerializeField] private PCCitizenWorkforce Workforce;
        [SerializeField] private PCBuildingInstance BuildingInstance;
        [SerializeField] private PCUICitizenSkillSlotMiniatureView MiniatureSkillSlots;

        [SerializeField] private PCUIWorkforceCitizenSkillRowView SkillRow;
        [SerializeField] private List<PCUIWorkforceCitizenSkillRowView> SkillRows;

        [SerializeField] private Button FillWithWorkersButton;
        [SerializeField] private Button ClearWorkersButton;

        [SerializeField] private RectTransform ButtonsRoot;

        private bool Initialized;

        // Data Model
        private PCBuildingWorkforceViewModel ViewModel;

        // Input Data
        public WorkforceType WorkforceTypeView { get; private set; }

        public Button GetFillWithWorkersButton => FillWithWorkersButton;
        public Button GetClearWorkersButton => ClearWorkersButton;

        public RectTransform GetButtonsRoot => ButtonsRoot;

        /// <summary>
        /// A null view model or workforce returns early without hiding or otherwise changing the
        /// view. Skill slots are shown unless there is a building that has a resource warehouse
        /// function.
        /// </summary>
        public void Set(PCBuildingWorkforceViewModel viewModel)
        {
            ViewModel = viewModel;

            if ((ViewModel == null) || (ViewModel.Workforce == null))
            {
                return;
            }

            Setup(ViewModel.BuildingInstance, WorkforceType.Workers, ViewModel.Workforce, showSkillSlots: !ViewModel.BuildingInstance || ViewModel.BuildingInstance.GetFunctionInstanceByType<PCBuildingFunctionResourceWarehouse>() == null);
        }

        /// <summary>
        /// Miniature slots are initialized only on the first call. A null workforce hides the view
        /// and returns, even if a Workforce was stored earlier; a non-null workforce replaces the
        /// stored one.
        /// </summary>
        public void Setup(
            PCBuildingInstance buildingInstance,
            WorkforceType workforceType,
            PCCitizenWorkforce workforce = null,
            bool interactable = true,
            bool showButtons = true,
            bool showSkillSlots = true)
        {
            if (!Initialized)
            {
                Initialized = true;

                if (MiniatureSkillSlots)
                {
                    MiniatureSkillSlots.Initialize();
                }
            }

            if (workforce)
            {
                Workforce = workforce;
            }

            BuildingInstance = buildingInstance;

            if (workforce is null)
            {
                Hide();

                return;
            }

            // Listeners are removed in both branches, so repeated Setup calls never stack
            // duplicate handlers; with showButtons false the buttons have no handlers left.
            if (!showButtons)
            {
                ClearWorkersButton.onClick.RemoveAllListeners();
                FillWithWorkersButton.onClick.RemoveAllListeners();
            }
            else
            {
                FillWithWorkersButton.onClick.RemoveAllListeners();
                ClearWorkersButton.onClick.RemoveAllListeners();

                FillWithWorkersButton.onClick.AddListener(FillWithWorkers);
                ClearWorkersButton.onClick.AddListener(ClearWorkers);
            }

            ButtonsRoot.gameObject.TrySetActive(showButtons);

            Interactable = interactable;
            WorkforceTypeView = workforceType;

            // Visibility depends only on slot count; a workforce with zero slots is hidden.
            if (Workforce.GetWorkforceSlots() > 0)
            {
                Show();
            }
            else
            {
                Hide();
            }

            var skillSlotsCollection = Workforce.WorkforceSkillsSlots;

            // With zero skill slots, the rows keep whatever active state the previous Setup left
            // them in.
            if (skillSlotsCollection.Count > 0)
            {
                SkillRow.Hide();

                // hide skill slots because they go out from bounds and have overlaps
                foreach (PCUIWorkforceCitizenSkillRowView skillRow in SkillRows)
                {
                    skillRow.gameObject.TrySetActive(false);
                }

                // With 3 slots and 2 pooled rows, rows 0 and 1 are reused and a third is created
                // under the template's parent and added to the pool, which then holds 3.
                for (int i = 0; i < skillSlotsCollection.Count; i++)
                {
                    PCUIWorkforceCitizenSkillRowView skillView;

                    if (i < SkillRows.Count)
                    {
                        skillView = SkillRows[i];
                    }
                    else
                    {
                        skillView = Factory.Create(SkillRow, SkillRow.transform.parent);
                        SkillRows.Add(skillView);
                    }

                    skillView.Setup(BuildingInstance, this, skillSlotsCollection[i], interactable, showSkillSlots);
                    skillView.gameObject.TrySetActive(true);
                }
            }

            if (MiniatureSkillSlots && BuildingInstance)
            {
                MiniatureSkillSlots.Setup(BuildingInstance.Building);
            }
        }

        /// <summary>
        /// Covers every pooled row, including rows deactivated because the current workforce has
        /// fewer slots than the pool.
        /// </summary>
        public void FillWithWorkers()
        {
            foreach (PCUIWorkforceCitizenSkillRowView skillRow in SkillRows)
            {
                skillRow.TryFillWithWorkers();
            }
        }

        public void ClearWorkers()
        {
            foreach (PCUIWorkforceCitizenSkillRowView skillRow in SkillRows)
            {
                skillRow.ClearWorkers();
            }
        }

        /// <summary>
        /// Switches slot events off on every pooled row, whether or not that row is active.
        /// </summary>
        private void TurnOffSlotsEvents(PCCitizenWorkforce sourceWorkforce)
        {
            SkillRows.ForEach(skillRow => skillRow.TurnOffSlotsEvents());
        }

        private void TurnOnSlotsEvents(PCCitizenWorkforce sourceWorkforce)
        {
            SkillRows.ForEach(skillRow => skillRow.TurnOnSlotsEvents());
        }
    }
}
