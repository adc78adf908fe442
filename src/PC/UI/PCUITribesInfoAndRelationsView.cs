/*
 * Drives one tribe window that switches between three states held in WindowViewModel.WindowState:
 * relations, tribe info and leader change. Each public Show* entry point sets the state, runs the
 * matching Initialize* method and then calls Show(). Each Initialize* method replaces a missing or
 * inactive selected tribe with a fallback, fills the view models and the header, enters the first
 * active region and raises EventViewContentChanged. Show and Hide keep the toolbar-hidden
 * subscription, telemetry and ToggleView listeners in step, and OnEnable sizes listed objects from
 * the saved UI scale. Unbind releases the subscription and the event listeners.
 */
using System.Linq;
using System;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using VM;
using Zenject;
using JetBrains.Annotations;
using PC.Citizens;
using PC.Extensions;

namespace PC.UI
{
    public class PCUITribesInfoAndRelationsView : PCUIViewExpanded
    {
        /// <summary>
        /// Source of the tribe lists used for fallback selection and for previous/next cycling.
        /// </summary>
        [Inject, SerializeField] private PCCitizenManager CitizenManager;
        /// <summary>
        /// Raised with true at the end of a successful Show and with false only when Hide actually
        /// hides the window.
        /// </summary>
        public Action<bool> ToggleView;
        public Action<PCCitizenTribe> EventMainTribeChanged;
        public event Action EventViewContentChanged;
        [SerializeField, Inject] private IUIController UIController;
        /// <summary>
        /// The backing field is public, so assigning it directly skips the RefreshModel call made
        /// by the property setter.
        /// </summary>
        public PCCitizenTribe _TribeSelected;
        public PC.ViewModels.PCTribeRelationsViewModel WindowViewModel;
        public PC.ViewModels.PCTribesEmblemMapViewModel EmblemsViewModel;
        public PCTribeSummaryViewModel TribeInfoViewModel;
        private PCUIToolbarSelectionController ToolbarSelectionController;
        /// <summary>
        /// Holds the state that was active before ShowTribeLeaderChangeWindow, so
        /// ShowLastOpenedWindow can return to it. Only TRIBE_INFO and RELATIONS lead to a window
        /// there.
        /// </summary>
        private PC.ViewModels.WindowState _BackWindowState;
        [SerializeField] private TextMeshProUGUI WindowHeader;
        [SerializeField] private List<PCUIRegion> MainRegions = new List<PCUIRegion>();
        [SerializeField] public PCUIScaleLevelDefinitionSet ScaleLevelDefinitionSet;
        /// <summary>
        /// OnEnable sets the local scale of each of these to the saved scale modifier.
        /// </summary>
        [SerializeField] private List<RectTransform> ObjectsToCompensateUiScale = new List<RectTransform>();
        [SerializeField] public RectTransform WindowHeaderContainer;

        /// <summary>
        /// Every assignment runs RefreshModel, even when the same tribe is assigned again;
        /// assigning null skips the recalculation.
        /// </summary>
        public PCCitizenTribe TribeSelected
        {
            set
            {
                _TribeSelected = value;
                RefreshModel();
            }
            get
            {
                return _TribeSelected;
            }
        }

        [SerializeField] private PCUIInvokeButtonClickWithMouseRightButtonDown RightButtonDownInvoker;

        /// <summary>
        /// The saved index is used only when CanvasScalerDefinitions has an entry at that index.
        /// Its ScaleModifier sizes the objects, and the header y is -50 when the modifier is below
        /// 1 and -110 otherwise. For example, 0.8 gives scale 0.8 and y -50, while 1.2 gives -110.
        /// A missing key or an index past the end resets the scale to 1 and y to -110. The x
        /// position is kept in every case, and base.OnEnable runs after this layout.
        /// </summary>
        public override void OnEnable()
        {
            if (VMUserPrefsManager.HasKey(PCUserPrefsKeys.GameplayUserInterfaceScaleKeyIndex))
            {
                var prefsScaleIndex = VMUserPrefsManager.GetValue(PCUserPrefsKeys.GameplayUserInterfaceScaleKeyIndex);
                if (ScaleLevelDefinitionSet.CanvasScalerDefinitions.Count > prefsScaleIndex)
                {
                    var prefsScale = ScaleLevelDefinitionSet.CanvasScalerDefinitions[prefsScaleIndex].ScaleModifier;
                    this.RescaleObjects(prefsScale);

                    if (ScaleLevelDefinitionSet.CanvasScalerDefinitions[prefsScaleIndex].ScaleModifier < 1f)
                    {
                        this.WindowHeaderContainer.anchoredPosition = new Vector2(WindowHeaderContainer.anchoredPosition.x, -50f);
                    }
                    else
                    {
                        this.WindowHeaderContainer.anchoredPosition = new Vector2(WindowHeaderContainer.anchoredPosition.x, -110f);
                    }
                }
                else
                {
                    this.RescaleObjects(1);
                    this.WindowHeaderContainer.anchoredPosition = new Vector2(WindowHeaderContainer.anchoredPosition.x, -110f);
                }
            }
            else
            {
                this.RescaleObjects(1f);
                this.WindowHeaderContainer.anchoredPosition = new Vector2(WindowHeaderContainer.anchoredPosition.x, -110f);

            }
            base.OnEnable();
        }

        /// <summary>
        /// Overwrites the local scale instead of multiplying it, so repeated enables do not
        /// compound.
        /// </summary>
        private void RescaleObjects(float scale)
        {
            foreach (var objectToCompensateUiScale in ObjectsToCompensateUiScale)
            {
                objectToCompensateUiScale.transform.localScale = new Vector3(scale, scale, scale);
            }
        }

        /// <summary>
        /// A tribe that is unset or no longer among the active tribes is replaced by the first
        /// tribe that is unlocked and has citizens. If no such tribe exists or the manager is
        /// missing, the method returns before the view models, header or event are touched.
        /// </summary>
        private void InitializeTribeRelationsWindow()
        {
            if (!(TribeSelected && CitizenManager.GetActiveTribes().Contains(TribeSelected)))
            {
                if (!CitizenManager)
                {
                    return;
                }

                var firstAvailableTribe = CitizenManager.GetTribes().FirstOrDefault(
                    tribe => tribe.IsUnlocked &&
                    !tribe.Citizens.IsNullOrEmpty());
                if (!firstAvailableTribe)
                {
                    return;
                }

                TribeSelected = firstAvailableTribe;
            }

            WindowViewModel.Set(TribeSelected);
            EmblemsViewModel.SelectedTribe = TribeSelected;
            EmblemsViewModel.Set(CitizenManager);

            // The header text is written without a null check here, unlike
            // InitializeTribeInfoWindow.
            WindowHeader.text = LocalizationStaticKeys.TOOLTIPDESCRIPTIONS_CommunityInfoViewHeader.GetTranslationFromId();
            EnterFirstActiveMainRegion();
            // Raised last, so listeners see the new tribe, header and entered region.
            EventViewContentChanged?.Invoke();
        }

        /// <summary>
        /// Uses the same fallback as the relations window and also fills TribeInfoViewModel with
        /// the chosen tribe.
        /// </summary>
        private void InitializeTribeInfoWindow()
        {
            if (!(TribeSelected && CitizenManager.GetActiveTribes().Contains(TribeSelected)))
            {
                if (!CitizenManager)
                {
                    return;
                }

                var firstAvailableTribe = CitizenManager.GetTribes().FirstOrDefault(
                    tribe => tribe.IsUnlocked &&
                    !tribe.Citizens.IsNullOrEmpty());
                if (!firstAvailableTribe)
                {
                    return;
                }

                TribeSelected = firstAvailableTribe;
            }

            WindowViewModel.Set(TribeSelected);
            TribeInfoViewModel.Set(TribeSelected);
            if (WindowHeader != null)
            {
                WindowHeader.text = LocalizationStaticKeys.TRIBEWINDOWVIEW_ClanSummary_Header.GetTranslationFromId();
            }
            EnterFirstActiveMainRegion();
            EventViewContentChanged?.Invoke();
        }

        /// <summary>
        /// The fallback here needs only an unlocked tribe, so a tribe without citizens can be
        /// chosen, unlike the other two windows.
        /// </summary>
        private void InitializeTribeLeaderChangeWindow()
        {
            if (!(TribeSelected && CitizenManager.GetActiveTribes().Contains(TribeSelected)))
            {
                if (!CitizenManager)
                {
                    return;
                }

                var firstAvailableTribe = CitizenManager.GetTribes().FirstOrDefault(
                    tribe => tribe.IsUnlocked);
                if (!firstAvailableTribe)
                {
                    return;
                }

                TribeSelected = firstAvailableTribe;
            }

            WindowViewModel.Set(TribeSelected);
            WindowHeader.text = LocalizationStaticKeys.TRIBEPANEL_ChangeLeader_Button.GetTranslationFromId();
            EnterFirstActiveMainRegion();
            EventViewContentChanged?.Invoke();
        }


        /// <summary>
        /// Telemetry is sent before the early return, so a call while already shown or during a
        /// transition animation is still recorded.
        /// </summary>
        public override void Show()
        {
            this.CallPanelToggleEventInTelemetry(WindowViewModel.WindowState.ToString(), true);
            if (IsShown ||
                (TransitionAnimationWindow && PCWindowTransitionEffect.Instance.IsDuringAnimation))
            {
                return;
            }
            base.Show();
            UIController.HideDefaultTooltip();
            RefreshModel();
            ToolbarSelectionController = PCUIToolbarSelectionController.Instance;
            // Removing the handler before adding it keeps a single subscription however often Show
            // runs.
            ToolbarSelectionController.EventToolbarSelectionHidden -= OnToolbarSelectionControllerHidden;
            ToolbarSelectionController.EventToolbarSelectionHidden += OnToolbarSelectionControllerHidden;
            EnterFirstActiveMainRegion();
            ToggleView?.Invoke(true);
        }

        /// <summary>
        /// Lets the selected tribe's unrest be recalculated only if a recalculation was requested.
        /// </summary>
        private void RefreshModel()
        {
            if (TribeSelected != null)
            {
                TribeSelected.TribeUnrest.ExecuteRecalculateUnrestIfRequested();
            }
        }

        /// <summary>
        /// Does nothing during a transition animation or when already hidden. Otherwise it hides,
        /// drops the toolbar handler and notifies ToggleView.
        /// </summary>
        public override void Hide()
        {
            if (TransitionAnimationWindow &&
                PCWindowTransitionEffect.Instance.IsDuringAnimation)
            {
                return;
            }
            if (IsShown)
            {
                this.CallPanelToggleEventInTelemetry(WindowViewModel.WindowState.ToString(), false);
                base.Hide();
                if (ToolbarSelectionController)
                {
                    ToolbarSelectionController.EventToolbarSelectionHidden -= OnToolbarSelectionControllerHidden;
                }
                ToggleView?.Invoke(false);
            }
        }

        /// <summary>
        /// The first enabled window flag decides which window is rebuilt, checked in the order
        /// relations, info, leader change. The Initialize* method may still replace the tribe with
        /// a fallback, but the event always carries the argument.
        /// </summary>
        public void MainTribeSelected(PCCitizenTribe tribeSelected)
        {
            TribeSelected = tribeSelected;
            if (WindowViewModel.TribeRelationsWindowEnabled)
            {
                InitializeTribeRelationsWindow();
            }
            else if (WindowViewModel.TribeInfoWindowEnabled)
            {
                InitializeTribeInfoWindow();
            }
            else if (WindowViewModel.ChangeLeaderWindowEnabled)
            {
                InitializeTribeLeaderChangeWindow();
            }
            EventMainTribeChanged?.Invoke(tribeSelected);
        }

        /// <summary>
        /// Works as a toggle. When hidden, it opens relations; when already showing relations, it
        /// hides; when showing another state, it switches. Initialization runs before Show, so the
        /// view models are filled before Show enters a region.
        /// </summary>
        public void ShowTribeRelationsWindowNoTribeSelected()
        {
            if (!IsShown)
            {
                WindowViewModel.WindowState = PC.ViewModels.WindowState.RELATIONS;
                InitializeTribeRelationsWindow();
                Show();
                return;
            }

            if (WindowViewModel.WindowState == PC.ViewModels.WindowState.RELATIONS)
            {
                Hide();
                return;
            }

            WindowViewModel.WindowState = PC.ViewModels.WindowState.RELATIONS;
            InitializeTribeRelationsWindow();
            Show();
        }

        /// <summary>
        /// The same toggle as the relations entry point, but it does not record _BackWindowState.
        /// </summary>
        public void ShowChangeLeaderWindowNoTribeSelected()
        {
            if (!IsShown)
            {
                WindowViewModel.WindowState = PC.ViewModels.WindowState.LEADERCHANGE;
                InitializeTribeLeaderChangeWindow();
                Show();
                return;
            }

            if (WindowViewModel.WindowState == PC.ViewModels.WindowState.LEADERCHANGE)
            {
                Hide();
                return;
            }

            WindowViewModel.WindowState = PC.ViewModels.WindowState.LEADERCHANGE;
            InitializeTribeLeaderChangeWindow();
            Show();
        }

        /// <summary>
        /// With a null argument, the first active tribe is used, or null if there is none, which
        /// leaves the choice to the Initialize fallback. Because the toggle runs afterwards,
        /// calling this while relations is already showing hides the window.
        /// </summary>
        public void ShowTribeRelationsWindowWithTribeSelected(PCCitizenTribe tribeSelected)
        {
            if (tribeSelected != null)
            {
                TribeSelected = tribeSelected;
            }
            else
            {
                TribeSelected = CitizenManager.GetActiveTribes().FirstOrDefault();
            }
            ShowTribeRelationsWindowNoTribeSelected();
        }

        /// <summary>
        /// This is not a toggle. When already shown, Show returns early, so only the content and
        /// header change.
        /// </summary>
        public void ShowTribeInfoWindowNoTribeSelected()
        {
            WindowViewModel.WindowState = PC.ViewModels.WindowState.TRIBE_INFO;
            InitializeTribeInfoWindow();
            Show();
        }

        /// <summary>
        /// While the window is shown, the argument is ignored. It hides if tribe info is already
        /// showing and otherwise switches to tribe info.
        /// </summary>
        public void ShowTribeInfoWindowWithTribeSelected(PCCitizenTribe tribeSelected)
        {
            if (!IsShown)
            {
                if (tribeSelected != null)
                {
                    TribeSelected = tribeSelected;
                }
                else
                {
                    TribeSelected = CitizenManager.GetActiveTribes().FirstOrDefault();
                }

                ShowTribeInfoWindowNoTribeSelected();
            }
            else
            {
                if (WindowViewModel.WindowState == PC.ViewModels.WindowState.TRIBE_INFO)
                {
                    Hide();
                }
                else
                {
                    ShowTribeInfoWindowNoTribeSelected();
                }
            }
        }

        public void ShowTribeLeaderChangeWindow()
        {
            _BackWindowState = WindowViewModel.WindowState;
            WindowViewModel.WindowState = PC.ViewModels.WindowState.LEADERCHANGE;
            InitializeTribeLeaderChangeWindow();
            Show();
        }

        /// <summary>
        /// In the leader change state, neither branch matches and nothing happens.
        /// </summary>
        public void ChangeWindowViewBetweenRelationsAndSummary()
        {
            if (WindowViewModel.TribeRelationsWindowEnabled)
            {
                ShowTribeInfoWindowNoTribeSelected();
            }
            else if (WindowViewModel.TribeInfoWindowEnabled)
            {
                ShowTribeRelationsWindowNoTribeSelected();
            }
        }

        /// <summary>
        /// The relations branch goes through the toggle method, but since the window is shown in
        /// LEADERCHANGE, it switches instead of hiding. If _BackWindowState is itself LEADERCHANGE,
        /// nothing happens.
        /// </summary>
        public void ShowLastOpenedWindow()
        {
            if (_BackWindowState == PC.ViewModels.WindowState.TRIBE_INFO)
            {
                ShowTribeInfoWindowNoTribeSelected();
            }
            else if (_BackWindowState == PC.ViewModels.WindowState.RELATIONS)
            {
                ShowTribeRelationsWindowNoTribeSelected();
            }
        }

        /// <summary>
        /// Choosing the tribe that is already selected for comparison clears it, so repeated clicks
        /// alternate between set and cleared.
        /// </summary>
        public void TribeSelectedForComparison(PCCitizenTribe tribeSelectedForRelationDetails)
        {
            if (WindowViewModel.TribeSelectedForInfo == tribeSelectedForRelationDetails)
            {
                WindowViewModel.TribeSelectedForInfo = null;
            }
            else
            {
                WindowViewModel.TribeSelectedForInfo = tribeSelectedForRelationDetails;
            }
            WindowViewModel.Refresh();
        }

        public void HandleChangeLeaderToggle(bool active)
        {
            if (active)
            {
                ShowTribeLeaderChangeWindow();
            }
            else
            {
                ShowLastOpenedWindow();
            }
        }

        /// <summary>
        /// After the toolbar selection closes, focus returns to the first active main region within
        /// the same view.
        /// </summary>
        private void OnToolbarSelectionControllerHidden()
        {
            var regionToEnter = MainRegions.FirstOrDefault(r => r.isActiveAndEnabled);
            if (regionToEnter)
            {
                regionToEnter.EnterRegionInTheSameView();
            }
        }

        private void EnterFirstActiveMainRegion()
        {
            // Checking Any first keeps the First call below from throwing when no region is
            // active.
            if (!MainRegions.Any(r => r.isActiveAndEnabled))
            {
                return;
            }

            var regionToEnter = MainRegions.First(r => r.isActiveAndEnabled);
            if (regionToEnter)
            {
                regionToEnter.EnterRegionInFirstView();
            }
        }

        /// <summary>
        /// Cycles backwards with wraparound by arrival order. An index of 0, or -1 when the tribe
        /// is not in the list, selects the last tribe; for example, with 3 tribes, index 0 gives
        /// index 2.
        /// </summary>
        public void SelectPreviousClanInWindow()
        {
            PCCitizenTribe clanToShow;
            var activeTribes = CitizenManager.GetActiveTribesListSortedByArriveTick();
            var currentClanIndex = activeTribes.IndexOf(TribeSelected);
            if (currentClanIndex <= 0)
            {
                clanToShow = activeTribes[activeTribes.Count - 1];
            }
            else
            {
                clanToShow = activeTribes[currentClanIndex - 1];
            }

            if (clanToShow != null)
            {
                MainTribeSelected(clanToShow);
            }
        }

        /// <summary>
        /// Cycles forwards with wraparound. The last index goes to 0, and a tribe missing from the
        /// list (index -1) also gives index 0.
        /// </summary>
        public void SelectNextClanInWindow()
        {
            PCCitizenTribe clanToShow;
            var activeTribes = CitizenManager.GetActiveTribesListSortedByArriveTick();
            var currentClanIndex = activeTribes.IndexOf(TribeSelected);
            if (currentClanIndex == activeTribes.Count - 1)
            {
                clanToShow = activeTribes[0];
            }
            else
            {
                clanToShow = activeTribes[currentClanIndex + 1];
            }

            if (clanToShow != null)
            {
                MainTribeSelected(clanToShow);
            }
        }
        /// <summary>
        /// Turns off closing by Escape and right-click while the onboarding sequence is displayed;
        /// HandleOnboardingSequenceFinished turns both back on.
        /// </summary>
        public void HandleOnboardingSequenceShown()
        {
            this.HideOnEscape = false;
            this.RightButtonDownInvoker.enabled = false;
        }

        public void HandleOnboardingSequenceFinished()
        {
            this.RightButtonDownInvoker.enabled = true;
            this.HideOnEscape = true;
        }

        /// <summary>
        /// The toolbar handler is removed before the references are cleared. TribeSelected is reset
        /// through the setter, which skips recalculation for null.
        /// </summary>
        public void Unbind()
        {
            if (ToolbarSelectionController != null)
            {
                ToolbarSelectionController.EventToolbarSelectionHidden -= OnToolbarSelectionControllerHidden;
            }

            EventViewContentChanged = null;
            EventMainTribeChanged = null;
            TribeSelected = null;
            RightButtonDownInvoker = null;
            UIController = null;
        }
    }
}
