/*
 * Opens a window when a non-silent game event is activated and lets the player pick one of its
 * choices with the mouse, number shortcuts, up and down, or confirm. Initialize, run by injection,
 * subscribes Refresh to event activation. Refresh shows the window, which hides other windows and
 * binds the input handlers, and then stores the event and starts the opening animation. Choice
 * views register into ChoiceViews, whose order fixes the shortcut numbers and the up and down
 * sequence. A picked choice plays the hide animation, then Hide clears the list, unbinds input and
 * resets the selection before the choice is applied.
 */
using System.Collections.Generic;
using DG.Tweening;
using PC.GameEvents;
using PC.UI.Audio;
using VM;
using VM.MVVM;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Zenject;

namespace PC.UI
{
    public class PCUIEventView : PCUIViewExpanded
    {
        [SerializeField, Inject] private IUIController UIController;
        [SerializeField] private PCUIDOTweenEventComponentsAnimator WindowAnimator;
        
        private PCGameEventInstance EventInstance;
        private PCGameEventsManager GameEventManager;
        /// <summary>
        /// Filled by RegisterChoiceView in registration order and emptied on every Hide, so views
        /// must register again for each event shown.
        /// </summary>
        private List<PCUIEventChoiceView> ChoiceViews = new List<PCUIEventChoiceView>();

        /// <summary>
        /// Index into ChoiceViews of the selected choice, moved by the shortcuts and by up and
        /// down, and reset to 0 on Hide.
        /// </summary>
        private int CurrentlySelectedChoiceIndex = 0;

        [SerializeField] private UnityEvent EventBeginAnimation;

        public override void Show()
        {
            UIController.HideWindows(IUIController.EWindowTypeToNotHide.None);
            base.Show();
            UIController.HideDefaultTooltip();
            // UnbindFromEvents removes these subscriptions from Hide and Uninstall, so the
            // shortcuts act only while the window is open.
            InputManager.EventFirstEventChoiceButtonDown += OnFirstChoiceButtonDown;
            InputManager.EventSecondEventChoiceButtonDown += OnSecondChoiceButtonDown;
            InputManager.EventThirdEventChoiceButtonDown += OnThirdChoiceButtonDown;
            InputManager.EventFourthEventChoiceButtonDown += OnFourthChoiceButtonDown;
            InputManager.EventFifthEventChoiceButtonDown += OnFifthChoiceButtonDown;
            InputManager.EventConfirmEventChoiceButtonDown += OnConfirmEventChoiceButtonDown;
            InputManager.EventHigherSelectableButtonDown += OnHigherSelectableButtonDown;
            InputManager.EventLowerSelectableButtonDown += OnLowerSelectableButtonDown;
        }

        public override void Hide()
        {
            ChoiceViews.Clear();
            UnbindFromEvents();
            CurrentlySelectedChoiceIndex = 0;
            // Clearing the selection keeps a highlighted choice from carrying over to the next
            // event.
            UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(null);
            base.Hide();
            
            TimeManager.SetBeforePauseTime();
        }

        private void UnbindFromEvents()
        {
            InputManager.EventFirstEventChoiceButtonDown -= OnFirstChoiceButtonDown;
            InputManager.EventSecondEventChoiceButtonDown -= OnSecondChoiceButtonDown;
            InputManager.EventThirdEventChoiceButtonDown -= OnThirdChoiceButtonDown;
            InputManager.EventFourthEventChoiceButtonDown -= OnFourthChoiceButtonDown;
            InputManager.EventFifthEventChoiceButtonDown -= OnFifthChoiceButtonDown;
            InputManager.EventConfirmEventChoiceButtonDown -= OnConfirmEventChoiceButtonDown;
            InputManager.EventHigherSelectableButtonDown -= OnHigherSelectableButtonDown;
            InputManager.EventLowerSelectableButtonDown -= OnLowerSelectableButtonDown;
        }

        public void Uninstall()
        {
            UnbindFromEvents();
            // The guard covers the case where Initialize never ran, since OnDestroy calls
            // Uninstall regardless.
            if (GameEventManager && GameEventManager.GetState())
            {
                GameEventManager.GetState().EventGameEventActivated -= Refresh;
            }
            UIController = null;
        }
        
        protected override void OnDestroy()
        {
            Uninstall();
            base.OnDestroy();
        }

        /// <summary>
        /// Called by Zenject with the manager, so that from then on every activated event reaches
        /// Refresh until Uninstall removes the handler.
        /// </summary>
        [Inject]
        private void Initialize(PCGameEventsManager gameEventManager)
        {
            GameEventManager = gameEventManager;
            GameEventManager.GetState().EventGameEventActivated += Refresh;
        }

        private void Refresh(PCGameEventInstance eventInstance)
        {
            // Silent events never open the window.
            if (eventInstance.HubAsset.Data.Silent)
            {
                return;
            }
            
            Show();
            EventInstance = eventInstance;
            EventBeginAnimation?.Invoke();
        }
        
        public void ChoiceButtonClicked(PCGameEventChoiceViewModel viewModel)
        {
            // The window is hidden and the choice applied only when the hide animation completes.
            WindowAnimator.BeginEventHideAnimation().OnComplete(() => 
            {
                ExecuteHide(viewModel);
            });
        }

        private void ExecuteHide(PCGameEventChoiceViewModel viewModel)
        {
            // Hiding first means that if applying the choice activates another event, this Hide
            // does not close the window that Refresh opens for it.
            Hide();
            EventInstance.SelectChoice(viewModel.EventChoiceAsset, true, true);
        }

        public void CloseButtonClicked()
        {
            // Each selection controller drops its current event, and the window is hidden inside
            // the loop, so with no controllers nothing is hidden.
            foreach (PCAbstractGameEventsSelectionController controller in GameEventManager.GetState().EventsSelectionControllers)
            {
                controller.DeactivateCurrentEvent();
                Hide();
            }
        }

        public void RegisterChoiceView(PCUIEventChoiceView choiceView)
        {
            // Null views are skipped, so the Nth non-null view registered is the one that the Nth
            // shortcut selects.
            if (choiceView !=null)
            {
                ChoiceViews.Add(choiceView);
            }
        }

        /// <summary>
        /// Each numbered handler selects the view at its fixed index only when enough views exist,
        /// so pressing the third with two registered does nothing.
        /// </summary>
        public void OnFirstChoiceButtonDown()
        {
            if (ChoiceViews.Count >= 1)
            {
                UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(ChoiceViews[0].gameObject);
                CurrentlySelectedChoiceIndex = 0;
            }
        }

        public void OnSecondChoiceButtonDown()
        {
            if (ChoiceViews.Count >= 2)
            {
                UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(ChoiceViews[1].gameObject);
                CurrentlySelectedChoiceIndex = 1;
            }
        }

        public void OnThirdChoiceButtonDown()
        {
            if (ChoiceViews.Count >= 3)
            {
                UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(ChoiceViews[2].gameObject);
                CurrentlySelectedChoiceIndex = 2;
            }
        }

        public void OnFourthChoiceButtonDown()
        {
            if (ChoiceViews.Count >= 4)
            {
                UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(ChoiceViews[3].gameObject);
                CurrentlySelectedChoiceIndex = 3;
            }
        }

        public void OnFifthChoiceButtonDown()
        {
            if (ChoiceViews.Count >= 5)
            {
                UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(ChoiceViews[4].gameObject);
                CurrentlySelectedChoiceIndex = 4;
            }
        }

        public void OnConfirmEventChoiceButtonDown()
        {
            // if there is no choice (choice closes the notification or there all only one choice in the event then we can fire the confirm
            if (EventInstance && EventInstance.HubAsset.ChoicesReadOnly.Count == 1)
            {
                UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(ChoiceViews[0].gameObject);
                CurrentlySelectedChoiceIndex = 0;
            }
            // Confirm submits whatever Button is currently selected, whether it was chosen by a
            // shortcut, by up and down or by the single-choice case above, and a selected object
            // without a Button is ignored.
            if (UnityEngine.EventSystems.EventSystem.current != null && UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject != null)
            {
                Button button = UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject.GetComponent<Button>();
                if (button != null)
                {
                    button.OnSubmit(new PointerEventData(UnityEngine.EventSystems.EventSystem.current));
                }
            }
        }

        public void OnHigherSelectableButtonDown()
        {
            // Up moves to the previous view and stops at index 0.
            if (CurrentlySelectedChoiceIndex > 0)
            {
                UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(ChoiceViews[CurrentlySelectedChoiceIndex - 1].gameObject);
                CurrentlySelectedChoiceIndex--;
            }
        }

        public void OnLowerSelectableButtonDown()
        {
            // Down stops at the last view, for example index 2 of three, and with no views Count -
            // 1 is -1, so nothing moves.
            if (CurrentlySelectedChoiceIndex < ChoiceViews.Count - 1)
            {
                UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(ChoiceViews[CurrentlySelectedChoiceIndex + 1].gameObject);
                CurrentlySelectedChoiceIndex++;
            }
        }
    }
}
