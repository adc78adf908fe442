/*
 * Extends the base view with window behavior: Show can start a shared transition effect, show a
 * blocking overlay and pause time, subscribe to the long-press cancel, and deactivate configured
 * objects while remembering which were visible. Hide either runs TransitionEndHide at once or, for
 * animated windows, schedules a delayed call that starts the closing transition and runs
 * TransitionEndHide when the effect reports its end. TransitionEndHide performs the base hide,
 * releases the overlay and pause when allowed, and restores the remembered objects. Subscriptions
 * made in Initialize and Show are dropped in OnDisable, Hide and Uninstall.
 */
using Zenject;
using UnityEngine.Events;
using DG.Tweening;
using System.Collections.Generic;
using System.Linq;
using PC.PCInput;
using PC.TerrainGrid;
using PC.ContentLock;

namespace PC.UI
{
    public class PCUIViewExpanded : PCUIView
    {
        public UnityEvent EventShow;
        public UnityEvent EventHide;

        private UnityEngine.Coroutine WindowTransitionCoroutine;
        [UnityEngine.HeaderAttribute("Blocking Overlay")]
        [UnityEngine.SerializeField] private bool WithBlockingOverlay;
        [UnityEngine.SerializeField] private bool UnlockCameraWhenBlocked;
        [UnityEngine.SerializeField] private bool ShouldBlockSave;
        [UnityEngine.SerializeField] private bool WithTransitionAnimation;
        public bool ShouldBlockToolbarsViews => WithBlockingOverlay;
        public bool TransitionAnimationWindow => WithTransitionAnimation;
        /// <summary>
        /// True between HideObjects and ShowObjects; stops either from running twice in a row.
        /// </summary>
        protected bool ObjectsHidden;
        [Zenject.Inject] protected PCUIBlockingOverlay BlockingOverlay;
        [Zenject.Inject] protected PC.PCTimeManager TimeManager;
        [Zenject.Inject] private PC.PCTelemetryManager TelemetryManager;

        [Zenject.Inject][UnityEngine.HideInInspector] private PCTerrainGridSelectionController TerrainGridSelectionController;
        [Zenject.Inject] private IUIController UIController;
        [Zenject.Inject] private PC.PCCoroutineManager CoroutineManager;
        [UnityEngine.SerializeField] private PCUIGenericButtons DefaultGenericButtons;

        [UnityEngine.HeaderAttribute(" ")]
        [Zenject.Inject] protected IInputManager InputManager;
        [Zenject.Inject] private IGameManager GameManager;
        private bool ForceHideTransition = false;

        [UnityEngine.SerializeField] protected List<UnityEngine.GameObject> ObjectsToHide = new List<UnityEngine.GameObject>();
        /// <summary>
        /// Maps each configured object to whether this view hid it and must restore it; filled with
        /// false in Initialize.
        /// </summary>
        protected Dictionary<UnityEngine.GameObject, bool> ObjectsToHideWithVisibilityStatus = new Dictionary<UnityEngine.GameObject, bool>();

        [Zenject.Inject]
        private void Initialize()
        {
            if (HideOnBackgroundClick)
            {
                // Remove-then-add keeps a single subscription if injection runs more than once.
                TerrainGridSelectionController.BackgroundClickAction -= OnBackgroundClickAction;
                TerrainGridSelectionController.BackgroundClickAction += OnBackgroundClickAction;
            }
            if(DefaultGenericButtons)
            {
                DefaultGenericButtons.Initialize(this);
            }

            if (!ObjectsToHide.IsNullOrEmpty())
            {
                foreach (UnityEngine.GameObject go in ObjectsToHide)
                {
                    // Dictionary.Add throws on a duplicate key, so each GameObject may appear only
                    // once in ObjectsToHide.
                    ObjectsToHideWithVisibilityStatus.Add(go, false);
                }
            }
        }

        public override void OnEnable()
        {
            // Save blocking starts only when configured, but OnDisable stops it unconditionally.
            if(ShouldBlockSave)
            {
                GameManager.StartBlockSaveByElement(this);
            }
            base.OnEnable();
        }

        protected override void OnDisable()
        {
            GameManager.StopBlockSaveByElement(this);
            InputManager.EventUICancelLongPress -= OnCancelButton;
            base.OnDisable();
        }

        public virtual void Uninstall()
        {
            InputManager.EventUICancelLongPress -= OnCancelButton;

            if (TerrainGridSelectionController)
            {
                TerrainGridSelectionController.BackgroundClickAction -= OnBackgroundClickAction;
            }

            TerrainGridSelectionController = null;
            UIController = null;
        }

        protected override void OnDestroy()
        {
            Uninstall();
            base.OnDestroy();
        }

        public override void Show()
        {
            // While a transition plays, Show returns at once, so the call is dropped rather than
            // queued.
            if (WithTransitionAnimation && PCWindowTransitionEffect.Instance.IsDuringAnimation)
            {
                return;
            }

            // Marks an already shown overlay that is listed in ObjectsToHide for restoration when
            // this window hides.
            if (BlockingOverlay.View)
            {
                if (BlockingOverlay.View.IsShown)
                {
                    if (ObjectsToHideWithVisibilityStatus.ContainsKey(BlockingOverlay.View.gameObject))
                    {
                        ObjectsToHideWithVisibilityStatus[BlockingOverlay.View.gameObject] = true;
                    }
                }
            }

            // The transition is skipped when the UI controller reports a window active this frame.
            if (WithTransitionAnimation && !UIController.WasAnyWindowActiveThisFrame)
            {
                BlockingOverlay.PrepareTransitionBackground(true);
                PCWindowTransitionEffect.Instance.ToggleWindowTransition(true);
            }

            base.Show();
            EventShow?.Invoke();

            if (WithBlockingOverlay)
            {
                ShowBlockingOverlay();
                // Paired with SetBeforePauseTime in TransitionEndHide.
                TimeManager.Pause(true);
            }

            if(HideOnEscape)
            {
                InputManager.EventUICancelLongPress -= OnCancelButton;
                InputManager.EventUICancelLongPress += OnCancelButton;
            }
            HideObjects();
        }

        private void ShowBlockingOverlay()
        {
            BlockingOverlay.Show(this, UnlockCameraWhenBlocked);
        }

        protected void HideObjects()
        {
            // Only objects active in the hierarchy are turned off and marked true; inactive ones
            // stay false, so ShowObjects does not turn on anything this view did not turn off.
            if (!ObjectsToHideWithVisibilityStatus.IsNullOrEmpty() && !ObjectsHidden)
            {
                foreach (UnityEngine.GameObject go in ObjectsToHide)
                {
                    if (go.activeInHierarchy && ObjectsToHideWithVisibilityStatus.Keys.Contains(go))
                    {
                        ObjectsToHideWithVisibilityStatus[go] = true;
                        go.SetActive(false);
                    }
                }
                ObjectsHidden = true;
            }
        }

        public override void Hide()
        {
            if (WithTransitionAnimation && PCWindowTransitionEffect.Instance.IsDuringAnimation)
            {
                return;
            }

            // Two closing paths: when another transition toggle is active and no forced transition
            // was requested, the window closes at once; otherwise the close effect starts after
            // 0.1 seconds and TransitionEndHide waits for TransitionEndEvent.
            if (WithTransitionAnimation)
            {
                if (UIController.AnyTransitionWindowToggleActive && !ForceHideTransition)
                {
                    TransitionEndHide();
                }
                else
                {
                    // Cancels a pending delayed close so repeated Hide calls leave one scheduled
                    // callback.
                    CoroutineManager.CancelCoroutine(WindowTransitionCoroutine);
                    WindowTransitionCoroutine = CoroutineManager.DelayedCall(0.1f, () =>
                    {
                        // The force flag set by ToggleHideTransition lasts for one close only.
                        ForceHideTransition = false;
                        BlockingOverlay.PrepareTransitionBackground(false);
                        PCWindowTransitionEffect.Instance.ToggleWindowTransition(false); 
                        // Remove-then-add leaves exactly one TransitionEndHide handler on the
                        // effect.
                        PCWindowTransitionEffect.Instance.TransitionEndEvent -= TransitionEndHide;
                        PCWindowTransitionEffect.Instance.TransitionEndEvent += TransitionEndHide;
                    }, true
                    );
                }
            }
            else
            {
                TransitionEndHide();
            }

            // Unsubscribed at once, even when the actual hide waits for the transition end.
            InputManager.EventUICancelLongPress -= OnCancelButton;
        }

        void TransitionEndHide()
        {
            // Unsubscribing here makes the handler one-shot per close, whether reached from the
            // event or called directly.
            PCWindowTransitionEffect.Instance.TransitionEndEvent -= TransitionEndHide;
            base.Hide();
            EventHide?.Invoke();

            // Animated windows keep the overlay and pause while the controller reports any window
            // active; other windows release them at once.
            if (!WithTransitionAnimation || !UIController.AnyWindowActive())
            {
                if (WithBlockingOverlay)
                {
                    BlockingOverlay.Hide();
                    TimeManager.SetBeforePauseTime();
                }
            }

            ShowObjects();
        }

        protected void ShowObjects()
        {
            if (!ObjectsToHideWithVisibilityStatus.IsNullOrEmpty() && ObjectsHidden)
            {
                foreach (UnityEngine.GameObject go in ObjectsToHide)
                {
                    if (ObjectsToHideWithVisibilityStatus.Keys.Contains(go))
                    {
                        // A hidden object that is itself a PCUIViewExpanded is reopened through
                        // Show so its own overlay, input and events run, not just activated.
                        PCUIViewExpanded uiviewExpanded = go.GetComponent<PCUIViewExpanded>();

                        if (ObjectsToHideWithVisibilityStatus[go])
                        {
                            if (uiviewExpanded)
                            {
                                uiviewExpanded.Show();
                            }
                            else
                            {
                                go.SetActive(true);
                            }
                        }

                        // Reset to false for every listed object, restored or not.
                        ObjectsToHideWithVisibilityStatus[go] = false;
                    }
                }
                ObjectsHidden = false;
            }
        }

        // Click handler

        protected virtual void OnCancelButton()
        {
            // Ignored while an onboarding window is active; otherwise the close is forced onto the
            // transition path before hiding.
            if (IsShown && !UIController.OnboardingWindowActive())
            {
                ToggleHideTransition();
                TryHide();
            }
        }

        // Click background handler
        protected virtual void OnBackgroundClickAction()
        {
            // Only clicks outside the view close it, judged by the hover flag from the pointer
            // handlers.
            if (IsShown && !IsHovered)
            {
                TryHide();
            }
        }

        protected virtual void BeginHide()
        {

        }

        private void TryHide()
        {
            // Animated world-object panels go to BeginHide, which does nothing here unless a
            // subclass overrides it.
            if (GetComponent<PCUIAnimatedWorldObjectPanel>())
            {
                BeginHide();
                return;
            }
            Hide();
        }

        public void ToggleHideTransition()
        {
            if (!TransitionAnimationWindow) return;
            ForceHideTransition = true;
        }

        protected override void CallPanelToggleEventInTelemetry(string panelName, bool toggleOn, PCTimeManager timeManager = null, PCTelemetryManager telemetryManager = null)
        {
            // Ignores the passed managers and uses the injected ones; unlike the base version it
            // needs both to be present.
            telemetryManager = TelemetryManager;
            if (!telemetryManager.HostIsInitialized) return;
            timeManager = TimeManager;
            System.Tuple<decimal, string, bool, int> eventLog = new System.Tuple<decimal, string, bool, int>(telemetryManager.Telemetry_Daytime, panelName, toggleOn, timeManager.GameCurrentTick);
            telemetryManager.TrySetEvent("panel_toggled", eventLog);
        }
    }
}
