/*
 * Drives the needs filter panel. On Show it rebuilds one toggle per active tribe and one per needs
 * status category, reusing pooled toggle instances. It then pushes the current selection to the
 * heatmap controller. Toggle callbacks update the heatmap, the active category and the
 * selected-tribe list. They also mark the category labels dirty, so LateUpdate recounts citizens
 * at most once per frame. Hide clears the heatmap filter and unsubscribes. The two toggle-to-data
 * dictionaries hold only the toggles bound in the latest refresh, while the lists keep every
 * pooled instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using I2.Loc;
using PC.Citizens;
using PC.Citizens.Needs;
using PC.Extensions;
using PC.WorldView;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using VM;
using Zenject;

namespace PC.UI
{
    public class PCUINeedFilterView : PCUIViewExpanded
    {
        /// <summary>
        /// Last category chosen through a toggle or SetFiltersAndShow; it survives Hide and is
        /// reused when SetFiltersAndShow receives no category.
        /// </summary>
        [field: SerializeField] public PCCitizenStatusCategoryAsset ActiveCategory { get; private set; }
        
        [SerializeField, Inject] LazyInject<PCHeatmapController> HeatmapController;
        [SerializeField, Inject, HideInInspector] PCCitizenNeedsDataManager NeedsDataManager;
        
        [Inject(Id = EViewType.NeedsFilter)] LazyInject<IView> ViewNeedsFilter;

        [Inject] PCCitizenManager CitizenManager;
        
        [Header("Need Filter View")]
        [SerializeField] TextMeshProUGUI Header;
        
        [Header("Needs Filter")]
        [SerializeField] TextMeshProUGUI NeedsFilterHeader;
        [SerializeField] TextMeshProUGUI NeedsFilterAmount;
        [SerializeField] ToggleGroup StatusCategoryToggleGroup;
        [SerializeField] PCUIToggleLabel StatusCategoryTogglePrefab;
        /// <summary>
        /// Pool of every category toggle created so far, active or not; slot i is reused for the
        /// i-th listed category on each refresh.
        /// </summary>
        List<PCUIToggleLabel> StatusCategoryToggles = new List<PCUIToggleLabel>();
        /// <summary>
        /// Cleared and refilled on every refresh, so it maps only the toggles currently bound to a
        /// category.
        /// </summary>
        Dictionary<PCUIToggleLabel, PCCitizenStatusCategoryAsset> ToggleToStatusCategory = new Dictionary<PCUIToggleLabel, PCCitizenStatusCategoryAsset>();
        
        [Header("Tribe Filter")]
        [SerializeField] TextMeshProUGUI TribesFilterHeader;
        [SerializeField] ToggleGroup TribeToggleGroup;
        [SerializeField] PCUICitizenTribeIdeologyEmblemToggle TribeTogglePrefab;
        List<PCUICitizenTribeIdeologyEmblemToggle> TribeToggles = new List<PCUICitizenTribeIdeologyEmblemToggle>();
        Dictionary<PCUICitizenTribeIdeologyEmblemToggle, PCCitizenTribe> ToggleToTribe = new Dictionary<PCUICitizenTribeIdeologyEmblemToggle, PCCitizenTribe>();
        /// <summary>
        /// Tribes toggled on by the player; an empty list is treated as all active tribes, see
        /// GetSelectedTribes.
        /// </summary>
        List<PCCitizenTribe> SelectedTribes = new List<PCCitizenTribe>();
        
        bool ReadyToHide;
        bool Initialized;

        public event Action OnTogglesValueChangedAction;

        /// <summary>
        /// The body runs once, guarded by Initialized. It hides the toggle templates when they sit
        /// in the hierarchy, since clones are created beside them under the same parent, and sets
        /// the localized headers.
        /// </summary>
        public void Initialize()
        {
            if (!Initialized)
            {
                Initialized = true;

                if (StatusCategoryTogglePrefab.transform.parent != null) StatusCategoryTogglePrefab.gameObject.TrySetActive(false);
                if (TribeTogglePrefab.transform.parent != null) TribeTogglePrefab.gameObject.TrySetActive(false);

                if (Header) Header.SetText(global::LocalizationStaticKeys.ISSUESVIEW_WindowTitle.GetTranslationFromId());
                if (NeedsFilterHeader) NeedsFilterHeader.SetText(global::LocalizationStaticKeys.ISSUESVIEW_IssuesModule.GetTranslationFromId());
                if (TribesFilterHeader) TribesFilterHeader.SetText(global::LocalizationStaticKeys.ISSUESVIEW_TribesModule.GetTranslationFromId());
            }
        }

        /// <summary>
        /// Clears event subscribers and drops the injected services, pools and lookup maps before
        /// the base teardown.
        /// </summary>
        public override void Uninstall()
        {
            OnTogglesValueChangedAction = null;
            
            CitizenManager = null;
            ViewNeedsFilter = null;
            HeatmapController = null;
            NeedsDataManager = null;
            
            StatusCategoryToggles = null;
            ToggleToStatusCategory = null;

            TribeToggleGroup = null;
            TribeTogglePrefab = null;
            TribeToggles = null;
            ToggleToTribe = null;
            SelectedTribes = null;

            ActiveCategory = null;
            
            base.Uninstall();
        }

        /// <summary>
        /// Set by toggle callbacks and consumed in LateUpdate, so several toggle changes in one
        /// frame cause a single label recount.
        /// </summary>
        bool CategoryTogglesAreDirty;
        bool TribeTogglesAreDirty;
        
        void LateUpdate()
        {
            if (CategoryTogglesAreDirty)
            {
                CategoryTogglesAreDirty = false;
                RefreshCategoryTogglesLabels();
            }

            if (TribeTogglesAreDirty)
            {
                TribeTogglesAreDirty = false;
            }
        }

        /// <summary>
        /// Rebuilds the tribe toggles before the category toggles, then syncs the heatmap with
        /// whichever toggles are already on.
        /// </summary>
        public override void Show()
        {
            base.Show();
            
            if (!ViewNeedsFilter.Value.IsActiveView()) ViewNeedsFilter.Value.Show();
            
            CallPanelToggleEventInTelemetry("Issues view", true, null);
            
            RefreshTribesToggles();
            RefreshStatusCategoryToggles();

            AddCallbacks();

            // Filter Heatmap
            foreach (var toggle in StatusCategoryToggles)
            {
                // Only the first active toggle that is on is sent; the break stops there because
                // OnNeedsFilterChanged takes a single category.
                if (toggle.gameObject.activeSelf && toggle.Toggle.isOn)
                {
                    HeatmapController.Value.OnNeedsFilterChanged(ToggleToStatusCategory[toggle]);
                    break;
                }
            }
            
            // With tribes bound, each toggle reports its own on-state, so inactive or off toggles
            // deselect their tribe; with none, the heatmap tribe selection is cleared outright.
            if (ToggleToTribe.Count > 0)
            {
                foreach (var toggle in TribeToggles)
                {
                    if (ToggleToTribe.ContainsKey(toggle))
                    {
                        HeatmapController.Value.OnTribeForNeedsChanged(ToggleToTribe[toggle], toggle.gameObject.activeSelf && toggle.Toggle.isOn);
                    }
                }
            }
            else
            {
                HeatmapController.Value.ClearSelectedTribesForNeeds();
            }
        }

        /// <summary>
        /// Clears the heatmap needs filter first, then unsubscribes the toggles before the base
        /// hide, so later toggle changes no longer reach the heatmap.
        /// </summary>
        public override void Hide()
        {
            HeatmapController.Value.OnNeedsFilterChanged(null);
            CallPanelToggleEventInTelemetry("Issues view", false, null);
            ClearCallbacks();
            
            base.Hide();

            if (ViewNeedsFilter.Value.IsActiveView()) ViewNeedsFilter.Value.Hide();
        }

        /// <summary>
        /// Listens for the category being set to null when a panel is shown that doesn't have a need category
        /// but will update the tribe as expected.
        /// </summary>
        public void SetFiltersAndShow(PCCitizenStatusCategoryAsset category, PCCitizenTribe tribe = null)
        {
            // Show runs first so the toggle maps are rebuilt before the lookups below.
            Show();
            
            PCUIToggleLabel toggle;

            if (category)
            {
                ActiveCategory = category;
                toggle = GetToggleByCategory(ActiveCategory);
            }
            else
            {
                // Example: with category null and no ActiveCategory yet, the first bound toggle is
                // picked. With category null and an earlier ActiveCategory, that category's toggle
                // is looked up, which is null if the category is no longer listed.
                if (!ActiveCategory && ToggleToStatusCategory.Count > 0)
                {
                    toggle = ToggleToStatusCategory.ElementAt(0).Key;
                }
                else
                {
                    toggle = GetToggleByCategory(ActiveCategory);
                }
            }

            // Only turns a toggle on; nothing is turned off here.
            if (toggle)
            {
                toggle.Toggle.isOn = true;
            }

            SelectTribe(tribe);
        }

        /// <summary>
        /// A null tribe turns every toggle in the tribe group off; otherwise the toggle bound to
        /// that tribe is switched on.
        /// </summary>
        private void SelectTribe(PCCitizenTribe tribe)
        {
            if (tribe)
            {
                ToggleToTribe
                    .FirstOrDefault(kvp => kvp.Value == tribe)
                    .Key.Toggle.isOn = true;
            }
            else
            {
                TribeToggleGroup.SetAllTogglesOff();
            }
        }

        /// <summary>
        /// Binds the i-th active tribe to the i-th pooled toggle, creating one from the template
        /// only when the pool is too short. Example: with 3 pooled toggles and 2 tribes, toggles 0
        /// and 1 are bound, and toggle 2 is unsubscribed and passed to Deactivate.
        /// </summary>
        void RefreshTribesToggles()
        {
            var activeTribes = CitizenManager.GetActiveTribes();
            ToggleToTribe.Clear();

            int index = 0;
            foreach (var tribe in activeTribes)
            {
                PCUICitizenTribeIdeologyEmblemToggle toggle;
                if (index >= TribeToggles.Count)
                {
                    toggle = Factory.Create(TribeTogglePrefab, TribeTogglePrefab.transform.parent);
                    toggle.Initialize();
                    TribeToggles.Add(toggle);
                }
                else
                {
                    toggle = TribeToggles[index];
                }
                
                ToggleToTribe.Add(toggle, tribe);
                
                toggle.SetValue(String.Empty);
                toggle.FixedTooltip.Content<VM.VMDescriptiveTooltipContent>().Setup(tribe.GetName(), tribe.GetDescription(), String.Empty, String.Empty);
                toggle.FixedTooltip.SetText(tribe.GetName());
                
                toggle.SetEmblemIcon(tribe.EmblemIcon);
                toggle.SetIcon(tribe.EmblemIcon);
                // Removing before adding keeps exactly one subscription even when Show runs again
                // on an already bound toggle.
                toggle.OnValueChangedAction -= OnTribeToggleValueChanged;
                toggle.gameObject.TrySetActive(true);
                toggle.OnValueChangedAction += OnTribeToggleValueChanged;
                
                ++index;
            }

            // Pooled toggles past the bound count lose their handler, then Deactivate receives the
            // pool and the first unused index.
            for (int i = index; i < TribeToggles.Count; i++)
            {
                var toggle = TribeToggles[i];
                if (toggle.gameObject.activeSelf)
                {
                    toggle.OnValueChangedAction -= OnTribeToggleValueChanged;
                }
            }
            
            Deactivate(TribeToggles, index);
        }

        /// <summary>
        /// Same pooling and subscription scheme as RefreshTribesToggles, applied to the needs
        /// status categories.
        /// </summary>
        void RefreshStatusCategoryToggles()
        {
            var activeStatusCategories = NeedsDataManager.GetNeedsStatusCategoriesForFilterView();
            ToggleToStatusCategory.Clear();
            
            int index = 0;
            foreach (var category in activeStatusCategories)
            {
                // A category with ID "Rest" gets no toggle and does not advance the index, so the
                // bound toggles stay contiguous in the pool.
                if (category.Data.ID.Equals("Rest")) continue;
                
                PCUIToggleLabel toggle;
                if (index >= StatusCategoryToggles.Count)
                {
                    toggle = Factory.Create(StatusCategoryTogglePrefab, StatusCategoryTogglePrefab.transform.parent);
                    toggle.Initialize();
                    StatusCategoryToggles.Add(toggle);
                }
                else
                {
                    toggle = StatusCategoryToggles[index];
                }
                
                ToggleToStatusCategory.Add(toggle, category);
                
                RefreshCategoryToggleLabels(toggle, category);
                
                toggle.SetIcon(category.GetIcon);
                toggle.OnValueChangedAction -= OnNeedToggleValueChanged;
                toggle.gameObject.TrySetActive(true);
                toggle.OnValueChangedAction += OnNeedToggleValueChanged;

                ++index;
            }

            for (int i = index; i < StatusCategoryToggles.Count; i++)
            {
                var toggle = StatusCategoryToggles[i];
                if (toggle.gameObject.activeSelf)
                {
                    toggle.OnValueChangedAction -= OnNeedToggleValueChanged;
                }
            }
            
            Deactivate(StatusCategoryToggles, index);
        }

        /// <summary>
        /// Sets the count, name and tooltip. A count of 3 shows "3", while 0 shows an empty string
        /// instead of "0".
        /// </summary>
        void RefreshCategoryToggleLabels(PCUIToggleLabel label, PCCitizenStatusCategoryAsset category)
        {
            var citizensWithNeedCount = GetCitizensCountWithChoosenNeedCategory(category);
            label.SetNeedValue(citizensWithNeedCount.ToString());
            if (citizensWithNeedCount == 0)
            {
                label.SetNeedValue(string.Empty);
            }
            label.SetValue(category.Data.NameKey.GetTranslationFromId());
            label.FixedTooltip.Content<VM.VMDescriptiveTooltipContent>().Setup(category.Data.NameKey.GetTranslationFromId(), String.Empty, category.Data.DescriptionKey.GetTranslationFromId(), String.Empty);
            label.FixedTooltip.SetText(category.Data.ID);
        }

        /// <summary>
        /// Returns null when no bound toggle maps to the category.
        /// </summary>
        public PCUIToggleLabel GetToggleByCategory(PCCitizenStatusCategoryAsset category)
        {
            return ToggleToStatusCategory.FirstOrDefault(kvp => kvp.Value == category).Key;
        }

        /// <summary>
        /// Returns the SelectedTribes list itself when it has entries, otherwise all active tribes,
        /// so an empty selection behaves like selecting every tribe.
        /// </summary>
        public IReadOnlyList<PCCitizenTribe> GetSelectedTribes()
        {
            if (SelectedTribes.Count > 0)
                return SelectedTribes;

            return CitizenManager.GetActiveTribes();
        }

        /// <summary>
        /// Sums the citizens with the category's status active over the selected tribes; for
        /// "Mortality", each tribe's deaths this month are added too. Example: tribes with 4 and 2
        /// such citizens plus 1 death give 7 for Mortality, otherwise 6.
        /// </summary>
        int GetCitizensCountWithChoosenNeedCategory(PCCitizenStatusCategoryAsset categoryID)
        {
            int result = 0;
            var selectedTribes = GetSelectedTribes();

            if (selectedTribes.Count == 0)
            {
                selectedTribes = CitizenManager.GetActiveTribes();
            }

            foreach (var tribe in selectedTribes)
            {
                result += tribe.TribeCitizensManager.GetTotalCitizensWithActiveStatusCategory(categoryID.Data.ID);

                if (tribe.TribeCitizensManager.TotalCitizenDeathsInCurrentMonthCount > 0  && categoryID.Data.ID == "Mortality")
                {
                    result += tribe.TribeCitizensManager.TotalCitizenDeathsInCurrentMonthCount;
                }
            }
            
            return result;
        }

        void AddCallbacks()
        {
        }

        /// <summary>
        /// Unsubscribes only toggles in the current maps; pooled toggles outside them were already
        /// unsubscribed during the refresh.
        /// </summary>
        void ClearCallbacks()
        {
            foreach (var toggle in ToggleToTribe)
            {
                toggle.Key.OnValueChangedAction -= OnTribeToggleValueChanged;
            }
            
            foreach (var toggle in ToggleToStatusCategory)
            {
                toggle.Key.OnValueChangedAction -= OnNeedToggleValueChanged;
            }
        }

        /// <summary>
        /// Adds the tribe when turned on and not yet listed, otherwise removes it. It then marks
        /// category labels dirty because their counts depend on the selected tribes.
        /// </summary>
        void OnTribeToggleValueChanged(PCUIToggleLabel toggle, bool isOn)
        {
            var tribe = ToggleToTribe[toggle as PCUICitizenTribeIdeologyEmblemToggle];
            
            HeatmapController.Value.OnTribeForNeedsChanged(tribe, isOn);
            
            if (isOn && !SelectedTribes.Contains(tribe))
            {
                SelectedTribes.Add(tribe);
            }
            else
            {
                SelectedTribes.Remove(tribe);
            }
            
            CategoryTogglesAreDirty = true;
            
            OnTogglesValueChangedAction?.Invoke();
        }

        /// <summary>
        /// Only a toggle turning on changes the heatmap filter and ActiveCategory; turning one off
        /// just marks the labels for a recount.
        /// </summary>
        void OnNeedToggleValueChanged(PCUIToggleLabel toggle, bool isOn)
        {
            if (isOn)
            {
                HeatmapController.Value.OnNeedsFilterChanged(ToggleToStatusCategory[toggle]);
                ActiveCategory = ToggleToStatusCategory[toggle];
            }

            CategoryTogglesAreDirty = true;
            
            OnTogglesValueChangedAction?.Invoke();
        }

        /// <summary>
        /// Recounts labels immediately, but only when the changed need belongs to a citizen of a
        /// selected tribe.
        /// </summary>
        void OnNeedValueChanged(PCCitizenNeedsManager a, PCCitizenNeedInstance needInstance)
        {
            if (GetSelectedTribes().Contains(needInstance.Owner.Tribe))
            {
                RefreshCategoryTogglesLabels();
            }
        }

        /// <summary>
        /// Recomputes count, name and tooltip for every bound category toggle.
        /// </summary>
        void RefreshCategoryTogglesLabels()
        {
            foreach (var item in ToggleToStatusCategory)
            {
                RefreshCategoryToggleLabels(item.Key, item.Value);
            }
        }
    }
}
