using PC.Citizens;
using PC.PCInput;
using PC.ViewModels;
using PC.ViewModels.Game;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace PC.UI
{
    /// <summary>
    /// Toolbar view for resources and game time. It keeps the pause, play and fast-forward toggles
    /// in step with the time manager. Initialize runs once injection completes. It binds the view
    /// models, subscribes to time changes and to the pause-toggle input, and hooks slider
    /// milestones when a fast-forward button exists. Toggle callbacks such as PauseTime, Play and
    /// FastForward* drive the time manager. OnEventTimeChanged only mirrors the new scale through
    /// SetIsOnWithoutNotify, so mirroring never fires those callbacks again. Blocking-overlay and
    /// clusters-view events, hooked once the game is ready, show or hide a cover over the buttons.
    /// OnDestroy removes every subscription.
    /// </summary>
    public class PCUIResourceTimeView : PCUIView
    {
        #region Injects
        
        [Inject] [UsedImplicitly] private IGameManager GameManager;
        [Inject] private PCResourceManager ResourceManager;
        [Inject] private PCTimeManager TimeManager;
        [Inject] private PCCitizenScheduleManager ScheduleManager;
        [Inject] private IInputManager InputManager;
        [Inject] private PCUIBlockingOverlay BlockingOverlay;
        /// <summary>
        /// Zenject LazyInject resolves the clusters view only when Value is first read, which
        /// happens from OnGameReadyToPlay or OnDestroy.
        /// </summary>
        [Inject(Id = EViewType.Clusters)] private LazyInject<IView> ViewClusters;

        #endregion

        #region Inspector Fields

        [SerializeField] private PCResourceManagerViewModel ResourceManagerViewModel;
        [SerializeField] private PCUITimeManagerViewModel TimeManagerViewModel;
        [SerializeField] private Toggle OtherResourcesToggle;
        [Space]
        [SerializeField] private PCUIGameTimeSlider TimeSlider;

        [SerializeField] private Toggle PauseToggle;
        [SerializeField] private Toggle PlayToggle;
        [SerializeField] private Toggle PlayFastForwardLevel1;
        [SerializeField] private Toggle PlayFastForwardLevel2;
        [SerializeField] private PCUIFastForwardButton FastForwardButton;
        [SerializeField] private ToggleGroup ToggleGroup;

        [SerializeField]
        private RectTransform ArrowButton;

        [SerializeField]
        private GameObject ButtonCoverForBlockingOverlay;

        #endregion

        #region Public Methods

        /// <summary>
        /// Zenject calls an [Inject] method after the injected fields are filled, so every manager
        /// used below is already available.
        /// </summary>
        [Inject]
        private void Initialize()
        {
            TimeManagerViewModel.Set(TimeManager);
            ResourceManagerViewModel.Set(ResourceManager);

            TimeManager.GetState().EventTimeChanged += OnEventTimeChanged;

            InputManager.TogglePauseUnpauseTime += OnTogglePauseUnpauseTime;

            // Slider milestones are wired only when a fast-forward button is assigned.
            if (FastForwardButton)
            {
                TimeManager.GetState().StateTimeMilestoneProgressUpdated += UpdateMilestoneProgress;
                TimeManager.GetState().StateTimeMilestoneUpdated += UpdateMilestone;
                TimeSlider.Setup();
            }

            // If the game is already ready, setup finishes at once. Otherwise it waits for the
            // ready event.
            if (!GameManager.IsGameReadyToPlay())
            {
                GameManager.EventGameReadyToPlay += OnGameReadyToPlay;
            }
            else
            {
                OnGameReadyToPlay();
            }
        }

        protected override void OnDestroy()
        {
            GameManager.EventGameReadyToPlay -= OnGameReadyToPlay;

            TimeManager.GetState().EventTimeChanged -= OnEventTimeChanged;
            InputManager.TogglePauseUnpauseTime -= OnTogglePauseUnpauseTime;
            TimeManager.GetState().StateTimeMilestoneProgressUpdated -= UpdateMilestoneProgress;
            TimeManager.GetState().StateTimeMilestoneUpdated -= UpdateMilestone;

            ViewClusters.Value.EventHide        -= HandleEventBlockingOverlayHidden;
            ViewClusters.Value.EventShow        -= HandleEventBlockingOverlayShown;
            BlockingOverlay.EventBlockingOverlayShown   -= HandleEventBlockingOverlayShown;
            BlockingOverlay.EventBlockingOverlayHidden  -= HandleEventBlockingOverlayHidden;

            base.OnDestroy();
        }

        private void HandleEventBlockingOverlayShown()
        {
            ButtonCoverForBlockingOverlay.TrySetActive( true);
        }

        private void HandleEventBlockingOverlayHidden()
        {
            ButtonCoverForBlockingOverlay.TrySetActive( false);
        }

        private void OnGameReadyToPlay()
        {
            // Removes the ready listener once it has fired, so the setup below is not repeated.
            GameManager.RemoveOnGameReadyToPlayListenerIfWasInvoked(OnGameReadyToPlay);

            ViewClusters.Value.EventHide          += HandleEventBlockingOverlayHidden;
            ViewClusters.Value.EventShow          += HandleEventBlockingOverlayShown;
            BlockingOverlay.EventBlockingOverlayShown     += HandleEventBlockingOverlayShown;
            BlockingOverlay.EventBlockingOverlayHidden    += HandleEventBlockingOverlayHidden;

            // Sets the initial toggle state from the time manager: either pause or play is on, and
            // both fast-forward level toggles are cleared.
            if (TimeManager.GetTimePaused)
            {
                PauseToggle.isOn = true;
                PlayToggle.isOn = false;
                if (PlayFastForwardLevel1)
                {
                    PlayFastForwardLevel1.isOn = false;
                }
                if (PlayFastForwardLevel2)
                {
                    PlayFastForwardLevel2.isOn = false;
                }
            }
            else
            {
                PauseToggle.isOn = false;
                PlayToggle.isOn = true;
                if (PlayFastForwardLevel1)
                {
                    PlayFastForwardLevel1.isOn = false;
                }
                if (PlayFastForwardLevel2)
                {
                    PlayFastForwardLevel2.isOn = false;
                }
            }
        }

        /// <summary>
        /// Reacts only to the toggle turning on, and passes false to Pause.
        /// </summary>
        private void TogglePause(bool isOn)
        {
            if(isOn)
                TimeManager.Pause(false);
        }

        private void TogglePlay(bool isOn)
        {
            TimeManager.Play(false);
        }

        public void HideOtherResources()
        {
            if (OtherResourcesToggle.isOn) 
                OtherResourcesToggle.isOn = false;
        }

        private void UpdateMilestoneProgress(int progress)
        {
            TimeSlider.Tick();
        }
        
        private void UpdateMilestone(int milestone)
        {
            TimeSlider.Tick();
            TimeSlider.AddTimeMilestone(true);
        }

        /// <summary>
        /// Setting allowSwitchOff to false on the ToggleGroup keeps one toggle in the group on at
        /// all times. SetIsOnWithoutNotify updates the toggle without running its onValueChanged
        /// callback. The fast-forward button is also returned to its plain graphic.
        /// </summary>
        private void ShowPause()
        {
            ToggleGroup.allowSwitchOff = false;
            PauseToggle.SetIsOnWithoutNotify(true);
            if (FastForwardButton)
            {
                FastForwardButton.SetRegularTimeScale();
            }
        }

        private void ShowPlay()
        {
            ToggleGroup.allowSwitchOff = false;
            PlayToggle.SetIsOnWithoutNotify(true);
            if (FastForwardButton)
            {
                FastForwardButton.SetRegularTimeScale();
            }
        }

        private void ShowFastForwardLevel1()
        {
            ToggleGroup.allowSwitchOff = false;
            if (PlayFastForwardLevel1)
            {
                PlayFastForwardLevel1.SetIsOnWithoutNotify(true);
            }
        }
        
        private void ShowFastForwardLevel2()
        {
            ToggleGroup.allowSwitchOff = false;
            if (PlayFastForwardLevel2)
            {
                PlayFastForwardLevel2.SetIsOnWithoutNotify(true);
            }
        }

        private void Skip(bool active)
        {
            TimeManager.SkipPhase();
        }
        
        private void SetLeisureTimeScale(bool active)
        {
            if(active)
                TimeManager.SetLeisurePhaseMaxForward();
        }

        /// <summary>
        /// Maps the new scale index to the UI. Any index at or below the pause scale shows pause,
        /// and the play scale shows play. Any other index is treated as fast-forward: the matching
        /// level toggle is turned on, play and pause are cleared, and the same index is passed to
        /// the fast-forward button, which clamps it to its own maximum.
        /// </summary>
        private void OnEventTimeChanged(int timeScaleIndex, int oldTimeScaleIndex)
        {
            if (timeScaleIndex <= TimeManager.GetPauseTimeScale)
            {
                ShowPause();
            }
            else if (timeScaleIndex == TimeManager.GetPlayTimeScale)
            {
                ShowPlay();
            }
            else
            {
                if (timeScaleIndex == TimeManager.GetFastForwardLevel1Scale)
                {
                    ShowFastForwardLevel1();
                }
                else if (timeScaleIndex == TimeManager.GetFastForwardLevel2Scale)
                {
                    ShowFastForwardLevel2();
                }
                
                ToggleGroup.allowSwitchOff = false;
                PlayToggle.SetIsOnWithoutNotify(false);
                PauseToggle.SetIsOnWithoutNotify(false);
                if (FastForwardButton)
                {
                    FastForwardButton.SetTimeScaleWithoutNotify(timeScaleIndex);
                }
            }
        }

        /// <summary>
        /// A ToggleGroup sends false to the toggle being switched off, so only the true call pauses
        /// time. The fast-forward button is then reset to its plain graphic.
        /// </summary>
        public void PauseTime(bool active)
        {
            ToggleGroup.allowSwitchOff = false;
            if (!active) return;
            TimeManager.Pause(true);
            if (FastForwardButton)
            {
                FastForwardButton.SetRegularTimeScale();
            }
        }

        public void Play(bool active)
        {
            ToggleGroup.allowSwitchOff = false;
            if (!active) return;
            TimeManager.Play(true);
            if (FastForwardButton)
            {
                FastForwardButton.SetRegularTimeScale();
            }
        }
        
        /// <summary>
        /// Marks play as on and pause as off while the fast-forward button applies and advances its
        /// own level cycle.
        /// </summary>
        public void FastForwardClick()
        {
            ToggleGroup.allowSwitchOff = false;
            PlayToggle.SetIsOnWithoutNotify(true);
            PauseToggle.SetIsOnWithoutNotify(false);
            if (FastForwardButton)
            {
                FastForwardButton.Click();
            }
        }
        
        /// <summary>
        /// Ignores the switch-off call and applies the first fast-forward level scale.
        /// </summary>
        public void FastForwardX2Click(bool active)
        {
            ToggleGroup.allowSwitchOff = false;
            if(!active) return;
            TimeManager.SetFastForward(TimeManager.GetFastForwardLevel1Scale, true);
        }

        /// <summary>
        /// Ignores the switch-off call and applies the second fast-forward level scale.
        /// </summary>
        public void FastForwardX3Click(bool active)
        {
            ToggleGroup.allowSwitchOff = false;
            if(!active) return;
            TimeManager.SetFastForward(TimeManager.GetFastForwardLevel2Scale, true);
        }

        public void RotateArrowButton()
        {
            // Each call turns the arrow half a turn around Z, so two calls restore its original
            // orientation.
            ArrowButton.transform.eulerAngles += new Vector3(0,0,180);
        }

        /// <summary>
        /// Keyboard pause toggle. It does nothing while any blocking overlay is active. When not
        /// paused, it pauses time. When paused, it plays if the stored pre-pause scale is the pause
        /// scale itself, and otherwise restores the scale that was active before pausing, for
        /// example the second fast-forward level.
        /// </summary>
        private void OnTogglePauseUnpauseTime()
        {
            if(PCUIBlockingOverlay.IsSomeActive())
                return;

            if (!PauseToggle.isOn)
            {
                TimeManager.Pause(true);
            }
            else
            {
                if (TimeManager.GetBeforePauseTimeScale == TimeManager.GetPauseTimeScale)
                {
                    TimeManager.Play(true);
                }
                else
                {
                    TimeManager.SetBeforePauseTime();
                }
            }
        }

        #endregion
    }
}
