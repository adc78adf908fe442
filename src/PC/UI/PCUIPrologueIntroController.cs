/*
 * Runs the prologue intro for a new game: it hides the HUD, locks user input and camera controls,
 * shows cinematic bars and a scripted camera zoom, and then restores the interface after a
 * tick-based delay or when certain onboarding sequences fire.
 * CheckGameStartStateAndInitiateUiSequence picks a variant from the onboarding preference and from
 * whether the scenario to run is available for show progression. Each variant arms flags or
 * subscribes handlers that later steps react to. Update checks those flags against the game tick,
 * and ITimeClient ticks raise the camera's zoom dampening until the UI is restored. The component
 * deactivates its own GameObject once its sequence ends.
 */
using System.Collections.Generic;
using UnityEngine;
using Zenject;
using VM;
using PC;
using PC.Extensions;
using PC.Onboarding;
using PC.PCInput;
using PC.GameEvents;
using PC.Scenarios;
using PC.TerrainGrid;
using PC.WorldView;
using UI;

namespace PC.UI
{
    public class PCUIPrologueIntroController : MonoBehaviour, ITimeClient
    {
        [Inject] private PCGameEventsManager GameEventsManager;
        [Inject] private PCScenarioManager ScenarioManager;
        [Inject] private PCOnboardingSequenceManager OnboardingSequenceManager;
        [Inject] private IUIController UIController;
        [Inject] private IInputManager InputManager;
        [Inject] private PCDefaults Defaults;
        [Inject] private ITimeManager TimeManager;
        [Inject] private IGameManager GameManager;
        [Inject] private PCTerrainGridSelectionController GridSelectionController;   

        [SerializeField] public Canvas ResourcesAndTimeToolbarCanvas = default;
        [SerializeField] public PCUIDOTweenSmoothYTransition ResourcesAndTimeToolbarAnimator = default;
        [SerializeField] private PCUIBottomToolbarController BottomToolbarController = default;
        [SerializeField] private PCUIDOTweenSmoothYTransition BottomToolbarControllerAnimator = default;
        [SerializeField] private PCUIDOTweenSmoothXTransition RightSidePanelAnimator = default;
        [SerializeField] public PCUIOnboardingWindowController OnboardingWindow = default;

        [SerializeField] private Canvas MainUIiCanvas = default;
        [SerializeField] private List<Canvas> AdditionalCanvasesToHideDurintPrologueIntro= new List<Canvas>();
        /// <summary>
        /// Records the canvases that HideAllActiveUiCanvases turned off. The revert re-enables only
        /// these and then clears the list, so canvases hidden by other code stay hidden.
        /// </summary>
        private List<Canvas> UiCanvasesToMaintain = new List<Canvas>();

        [SerializeField] private float OffsetBeforeUiShowOnIntroDelay = 3;
        /// <summary>
        /// Tick at which the cinematic bars animate. The serialized offset is divided by 0.1 and
        /// subtracted from the intro delay: an offset of 3 becomes 30 ticks, so with an intro delay
        /// of 100 ticks the bars move once the tick passes 70.
        /// </summary>
        private float TickOffsetBeforeUiShowOnIntroDelay => Defaults.IntroDelayTicks() - (OffsetBeforeUiShowOnIntroDelay / 0.1f);

        /// <summary>
        /// Armed by PrologueVariant. Update restores the UI on the first tick past
        /// Defaults.IntroDelayTicks and then clears this flag.
        /// </summary>
        private bool CheckIntroDelay;
        /// <summary>
        /// Armed whenever the cinematic bars are shown and cleared once they have been animated.
        /// </summary>
        private bool CheckIntroDelayWithOffset;

        [SerializeField] private Canvas CinematicCanvas = default;
        [SerializeField] private PCUIDOTweenSmoothYTransition TopCinematicBar = default;
        [SerializeField] private PCUIDOTweenSmoothYTransition BottomCinematicBar = default;

        private RTS_Camera RtsCamera;

        /// <summary>
        /// Camera dampening saved before the intro overrides it. It stays 0 if the camera was never
        /// set up, and SetPreviousZoomDampening treats 0 as nothing to restore.
        /// </summary>
        private float PreviousZoomDampening;

        /// <summary>
        /// Set when the scripted camera move starts, so Update does not restart it on later frames.
        /// </summary>
        public bool IsIntroAnimationPlaying = false;

        private ITimeClient _timeClientImplementation;

        void Start()
        {
            RtsCamera = GridSelectionController.Get_Main_RTS_Camera;
        }

        /// <summary>
        /// Runs on every tick while registered. It raises dampening from the 0.6 set in Update by
        /// 0.03 per tick, so the value passes 10 after 314 ticks and stops changing.
        /// </summary>
        public void OnTick(int tickFrequency)
        {
            if (RtsCamera.zoomDampening < 10)
            {
                RtsCamera.zoomDampening += 0.03f;
            }
        }

        void Update()
        {     
            // Starts the camera move once the game runs, no loading screen is shown and the
            // scenario is available for show progression. This does not depend on which variant
            // was chosen.
            if (GameManager.IsGameStarted()
                && !GameManager.HasActiveLoadingScreen()
                && !IsIntroAnimationPlaying
                && ScenarioManager.GetState().ScenarioToRun
                && ScenarioManager.GetState().ScenarioToRun.AvailableForShowProgression)
            {
                SetCameraPropertiesForPrologueAnimation();
                // Set after SetCameraPropertiesForPrologueAnimation has saved the old value, so
                // the revert restores the original value and not 0.6.
                RtsCamera.zoomDampening = 0.6f;

                IsIntroAnimationPlaying = true;

                RtsCamera.SetTargetZoomPosition(-RtsCamera.minZoom, false);
                RtsCamera.SetAnimationRotation();
            }


            if (!CheckIntroDelay && !CheckIntroDelayWithOffset)
            {
                return;
            }

            int currentTick = TimeManager.GameCurrentTick;

            if (CheckIntroDelayWithOffset)
            {
                // While the tick is at or below the bar threshold the method returns early, which
                // also puts off the intro-delay check. With a positive offset that threshold is
                // the lower one, so nothing is skipped.
                if (currentTick <= TickOffsetBeforeUiShowOnIntroDelay)
                {
                    return;
                }
                else
                {
                    CheckIntroDelayWithOffset = false;

                    TopCinematicBar.AnimateToRelative();
                    BottomCinematicBar.AnimateToRelative();
                }

            }

            if (CheckIntroDelay)
            {
                int introDelayTicks = Defaults.IntroDelayTicks();

                // The comparison is strict, so with an intro delay of 100 the UI comes back on
                // tick 101.
                if (currentTick <= introDelayTicks)
                {
                    return;
                }

                CheckIntroDelay = false;

                RevertHideAllActiveUiCanvasesAndEnableUserInput();
            }
        }

        public void CheckGameStartStateAndInitiateUiSequence()
        {
            // True when the stored onboarding-skipped preference is false.
            bool onboardingSkipped = !VMUserPrefsManager.GetValue(PCUserPrefsKeys.OnboardingSkippedKey);
            bool isPrologueIntroScenario = ScenarioManager.GetState().ScenarioToRun
                                            && ScenarioManager.GetState().ScenarioToRun.AvailableForShowProgression;

            // Preference false with a prologue scenario: bars, and the onboarding handlers restore
            // the UI. Preference true with a prologue scenario: bars, and the tick delay restores
            // it. Preference false without one: the UI is hidden with no input lock. Preference
            // true without one: nothing happens.
            if (onboardingSkipped
                && isPrologueIntroScenario)
            {
                PrologueTutorialVariant();
            }
            else if (!onboardingSkipped
                && isPrologueIntroScenario)
            { 
                PrologueVariant();
            }
            else if (onboardingSkipped)
            {
                NoPrologueTutorialVariant();
            }
        }

        /// <summary>
        /// CheckIntroDelay is not armed here, so only the onboarding handlers undo the hidden UI
        /// and the input lock.
        /// </summary>
        private void PrologueTutorialVariant()
        {
            ShowAndStartCinematicBarsAnimation();
            BindToOnboardingSequences();
            DisableUserUiInput();
            HideAllActiveUiCanvases();
        }

        private void PrologueVariant()
        {
            ShowAndStartCinematicBarsAnimation();
            DisableUserUiInput();
            HideAllActiveUiCanvases();
            CheckIntroDelay = true;
            // The first activated game event unlocks the toolbar notification and deactivates this
            // object. OnDisable then unregisters the tick client.
            GameEventsManager.GetState().EventGameEventActivated += OnFirstEventActivated;
        }

        private void ShowAndStartCinematicBarsAnimation()
        {
            CinematicCanvas.gameObject.SetActive(true);
            // The bars animate later, from Update, once the tick passes the offset threshold.
            CheckIntroDelayWithOffset = true;
        }

        private void NoPrologueTutorialVariant()
        {
            BindToOnboardingSequences();
            HideAllActiveUiCanvases();
        }

        private void ShowTopBar()
        {
            ResourcesAndTimeToolbarCanvas.enabled = true;
            ResourcesAndTimeToolbarAnimator.AnimateFrom();
        }

        private void BindToOnboardingSequences()
        {
            OnboardingSequenceManager.EventOnboardingSequenceFinished.Event += OnOnboardingFinished;
            OnboardingSequenceManager.EventOnboardingSequenceTriggered.Event += OnOnboardingTriggered;
        }

        private void UnbindFromOnboardingSequences()
        {
            OnboardingSequenceManager.EventOnboardingSequenceFinished.Event -= OnOnboardingFinished;
            OnboardingSequenceManager.EventOnboardingSequenceTriggered.Event -= OnOnboardingTriggered;
        }

        private void OnFirstEventActivated(PCGameEventInstance activatedGameEvent)
        {
            BottomToolbarController.TutorialLockOnNotification(false);

            // The handler removes itself, so it runs only once.
            GameEventsManager.GetState().EventGameEventActivated -= OnFirstEventActivated;
            gameObject.SetActive(false);
        }

        private void OnOnboardingTriggered(PCOnboardingSequenceInstance sequence)
        {
            // When time-management onboarding starts, the resources and time toolbar is shown
            // early. The revert then finds it enabled and does not animate it again.
            if (sequence.OnboardingSequence.Asset.Data.ID == "Seq_Time_TimeManagment") //Time management onboarding ID
            {
                ShowTopBar();
                return;
            }

            if (sequence.OnboardingSequence.Asset.Data.ID == "Seq_ScavengeExplore_01") //Complete onboarding ID
            {
                BottomToolbarController.TutorialLockOnNotification(false);
                UnbindFromOnboardingSequences();
                gameObject.SetActive(false);
                return;
            }
        }

        private void OnOnboardingFinished(PCOnboardingSequenceInstance sequence)
        {
            // If the preference is set by the time any sequence finishes, the hidden state is
            // undone at once and the controller shuts down.
            if (VMUserPrefsManager.GetValue(PCUserPrefsKeys.OnboardingSkippedKey))
            {
                UiSequenceBroken();
                UnbindFromOnboardingSequences();
                gameObject.SetActive(false);
            
                return;
            }

            if (sequence.OnboardingSequence.Asset.Data.ID == "Seq_Time_TimeManagment") //Time management onboarding ID
            {
                RevertHideAllActiveUiCanvasesAndEnableUserInput();
                return;
            }

            // If both sequences finish, the second revert finds the canvas list empty, but it
            // still replays the panel animations.
            if (sequence.OnboardingSequence.Asset.Data.ID == "Seq_Camera_Movement") //Camera movement onboarding ID
            {
                RevertHideAllActiveUiCanvasesAndEnableUserInput();
                return;
            }
        }

        private void UiSequenceBroken()
        {
            RevertHideAllActiveUiCanvasesAndEnableUserInput();
            BottomToolbarController.TutorialLockOnNotification(false);
        }

        private void DisableUserUiInput()
        {
            // Input is locked by enabling the prologue input context with this GameObject as
            // owner. EnableUserUiInput releases it through the same owner.
            InputManager.EnableInputContext(EInputContext.VM_PrologueInput, gameObject);
        }

        private void EnableUserUiInput()
        {
            InputManager.DisableInputContext(gameObject);
        }

        private void HideAllActiveUiCanvases()
        {
            UIController.IsUiHidden = true;

            UiCanvasesToMaintain.Clear();

            BottomToolbarController.TutorialLockOnNotification(true);

            // The main canvas is always recorded and disabled. Additional and child canvases are
            // recorded only if they were enabled, so the revert turns on nothing that was already
            // off.
            UiCanvasesToMaintain.Add(MainUIiCanvas);
            MainUIiCanvas.enabled = false;

            foreach (var canvas in AdditionalCanvasesToHideDurintPrologueIntro)
            {
                if (canvas.enabled)
                {
                    UiCanvasesToMaintain.Add(canvas);
                    canvas.enabled = false;
                }
            }

            foreach (Transform currentChild in MainUIiCanvas.transform)
            {
                // Skips this controller's own transform and, below, the onboarding window.
                if (currentChild == transform)
                {
                    continue;
                }

                Canvas currentCanvas = currentChild.GetComponent<Canvas>();

                if (currentCanvas
                    && currentCanvas.enabled
                    && currentCanvas.gameObject != OnboardingWindow.gameObject)
                {
                    UiCanvasesToMaintain.Add(currentCanvas);
                    currentCanvas.enabled = false;
                }
            }
        }

        private void RevertHideAllActiveUiCanvasesAndEnableUserInput()
        {
            // Read before any canvas is re-enabled, so a toolbar already shown by ShowTopBar is
            // not animated a second time.
            bool isResourcesToolbarVisible = ResourcesAndTimeToolbarCanvas.enabled;

            EnableUserUiInput();
            
            foreach (var canvas in UiCanvasesToMaintain)
            {
                if (!canvas.enabled)
                {
                    canvas.enabled = true;
                }
            }

            UiCanvasesToMaintain.Clear();

            UIController.IsUiHidden = false;
            BottomToolbarControllerAnimator.AnimateFrom();
            RightSidePanelAnimator.AnimateFrom();
            
            // After 1.5 seconds of real time, whatever the time scale, the saved dampening is
            // restored and the tick ramp stops.
            LeanTween.delayedCall(1.5f, SetPreviousZoomDampening).setIgnoreTimeScale(true);

            if (isResourcesToolbarVisible)
            {
                return;
            }

            ResourcesAndTimeToolbarAnimator.AnimateFrom();
        }

        private void SetPreviousZoomDampening()
        {
            if (PreviousZoomDampening > 0)
            {
                RtsCamera.zoomDampening = PreviousZoomDampening;
            }

            TimeManager.UnregisterClient(this);
        }

        private void SetCameraPropertiesForPrologueAnimation()
        {
            // Must run before Update sets 0.6, or the saved value would be the override.
            PreviousZoomDampening = RtsCamera.zoomDampening;

            RtsCamera.LockCameraControll = true;
            RtsCamera.useScrollwheelZooming = false;
            RtsCamera.useKeyboardZooming = false;
            RtsCamera.useKeyboardInput = false;
            RtsCamera.useScreenEdgeInput = false;
            RtsCamera.useKeyboardRotation = false;
            RtsCamera.useMouseRotation = false;
            RtsCamera.usePanning = false;

            // Frequency 1 calls OnTick on every tick until SetPreviousZoomDampening or OnDisable
            // unregisters the client.
            TimeManager.RegisterClient(this, 1);
        }

        private void OnDisable()
        {
            // Every path that deactivates the object also stops the dampening ramp here.
            TimeManager.UnregisterClient(this);
        }

        void OnDestroy()
        {
            UIController = null;
            RtsCamera.zoomDampening = PreviousZoomDampening;
            IsIntroAnimationPlaying = false;

            // Removes every handler that any variant may have added, because some paths end
            // without unsubscribing.
            TimeManager.UnregisterClient(this);
            UnbindFromOnboardingSequences();

            GameEventsManager.GetState().EventGameEventActivated -= OnFirstEventActivated;

            OnboardingSequenceManager.EventOnboardingSequenceFinished.Event -= OnOnboardingFinished;
            OnboardingSequenceManager.EventOnboardingSequenceTriggered.Event -= OnOnboardingTriggered;
        }
    }
}
