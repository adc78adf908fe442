/*
 * Pause menu opened and closed by the pause input. Opening sets the "Pause" audio snapshot and the
 * blur, and the closing paths restore "Default" and remove the blur. While the menu is shown, up,
 * down and submit input move through the ordered Buttons list. Any active popup takes cancel input
 * and suspends that navigation. Initialize must be called to hook the pause input, the save events
 * and the tip generator. Show attaches the navigation handlers, Hide detaches them, and
 * UnbindFromEvents, run on destroy, removes all of them.
 */
using System.Collections.Generic;
using System.Linq;
using PC;
using PC.PCInput;
using PC.UI;
using PC.ViewModels;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using VM.MVVM;
using Zenject;

public class PCUIPauseMenuController : PCUIViewExpanded 
{
    [Inject] public IGameManager GameManager;
    [Inject] private IUIController UIController;
    [Inject] private PCUITipsAndTricksController TipsAndTricksController;
    
    [SerializeField] private List<Button> Buttons = new List<Button>();
    [SerializeField] private List<GameObject> Popups = new List<GameObject>();
    
    [Inject(Id = "CoreEventAudioSnapshotChanged")] PCCoreEventStringParameter CoreEventAudioSnapshotChanged;
    [SerializeField] private PCCoreEventBoolParameter EventBlurFadeToggled;
    [SerializeField] private PCCoreEventBoolParameter EventBlurToggled;
    [SerializeField] private PCTipsAndTricksViewModel TipsAndTricksViewModel;
    [SerializeField] private CanvasGroup MainCanvasGroup;
    
    /// <summary>
    /// Index into Buttons. It is kept between openings, so the menu reopens on the last
    /// keyboard-selected button.
    /// </summary>
    private int CurrentButtonIndex;
    private bool AllowKeyboardInput => !Popups.Any(p => p.activeSelf);

    /// <summary>
    /// True from the before-save event until the after-save event. The pause input is ignored
    /// during that time.
    /// </summary>
    private bool IsGameDuringSave;
    
    public void Initialize()
    {
        InputManager.EventPauseMenu -= HandlePauseMenuButton;
        InputManager.EventPauseMenu += HandlePauseMenuButton;
        GameManager.EventBeforeGameSaved += OnEventBeforeGameSaved;
        GameManager.EventAfterGameSaveCompleted += OnEventAfterGameSaveCompleted;
        TipsAndTricksViewModel.RegisterNextRandomTipGeneration(SetRandomTipForTipsAndTricksModel);
    }
    
    private void OnEventBeforeGameSaved()
    {
        IsGameDuringSave = true;
    }
    
    private void OnEventAfterGameSaveCompleted()
    {
        IsGameDuringSave = false;
    }
    
    public void HandlePauseMenuButton()
    {
        // The pause input does nothing while a save runs, or while a pause-blocking animation
        // plays with an event window open.
        if ((UIController.AnimationForBlockPauseMenuActive && UIController.EventWindowActive()) || IsGameDuringSave)
            return;
        
        // The menu opens only when it is closed and no settings, save/load or onboarding window is
        // up. In every other case the input takes the closing branch.
        if (!IsShown && !UIController.AnySettingsWindowActive() && !UIController.SaveOrLoadMenuActive() && !UIController.OnboardingWindowActive())
        {
            UIController.HideViewPanels();
            Show();

            // The IsShown test in the filter means nothing is hidden unless Show left the menu
            // shown.
            foreach (var objToHide in ObjectsToHide.Where(obj => obj.activeInHierarchy && IsShown))
            {
                objToHide.SetActive(false);
            }
            
            ToggleBlur(true);
            CoreEventAudioSnapshotChanged.Invoke("Pause");
        }
        else
        {
            // This is read before Hide. When a settings window was active this frame, Hide returns
            // early, and audio and blur are left as they are.
            var shouldRestore = IsShown && !UIController.WasAnySettingsWindowActiveThisFrame;
            Hide();
            if (shouldRestore)
            {
                CoreEventAudioSnapshotChanged.Invoke("Default");
                ToggleBlur(false);
            }
        }
    }
    
    public override void Show()
    {
        UIController.HideDefaultTooltip();
        // A fresh random tip is set on each opening before the tips start cycling.
        SetRandomTipForTipsAndTricksModel();
        TipsAndTricksViewModel.StartShowingTips();

        if (CurrentButtonIndex >= 0 && CurrentButtonIndex < Buttons.Count)
        {
            EventSystem.current.SetSelectedGameObject(Buttons[CurrentButtonIndex].gameObject);
        }

        // Cancel is removed before it is added. The navigation handlers are added here and removed
        // in Hide, so they only act while the menu is open.
        InputManager.EventUICancelLongPress -= OnCancelButtonDown;
        InputManager.EventUICancelLongPress += OnCancelButtonDown;
        InputManager.EventHigherSelectableButtonDown += OnHigherSelectable;
        InputManager.EventLowerSelectableButtonDown += OnLowerSelectable;
        InputManager.EventMainMenuSubmitButtonDown += OnSubmit;

        base.Show();
    }

    public override void Hide()
    {
        // If a settings window was active in this same frame, the pause menu stays open and its
        // handlers stay attached.
        if (UIController.WasAnySettingsWindowActiveThisFrame)
            return;
        
        InputManager.EventHigherSelectableButtonDown -= OnHigherSelectable;
        InputManager.EventLowerSelectableButtonDown -= OnLowerSelectable;
        InputManager.EventMainMenuSubmitButtonDown -= OnSubmit;
        InputManager.EventUICancelLongPress -= OnCancelButtonDown;

        base.Hide();
    }
    
    protected override void OnCancelButton()
    {
        base.OnCancelButton();
        CoreEventAudioSnapshotChanged.Invoke("Default");
        ToggleBlur(false);
    }

    public void ResumeButtonHandler()
    {
        Hide();
        CoreEventAudioSnapshotChanged.Invoke("Default");
        ToggleBlur(false);
    }

    protected override void OnDestroy()
    {
        UnbindFromEvents();
        base.OnDestroy();
    }

    /// <summary>
    /// The null checks let this run even when injection never happened.
    /// </summary>
    public void UnbindFromEvents()
    {
        if (InputManager != null)
        {
            InputManager.EventUICancelLongPress -= OnCancelButtonDown;
            InputManager.EventPauseMenu -= HandlePauseMenuButton;
            InputManager.EventHigherSelectableButtonDown -= OnHigherSelectable;
            InputManager.EventLowerSelectableButtonDown -= OnLowerSelectable;
            InputManager.EventMainMenuSubmitButtonDown -= OnSubmit;
        }
        if (GameManager != null)
        {
            GameManager.EventBeforeGameSaved -= OnEventBeforeGameSaved;
            GameManager.EventAfterGameSaveCompleted -= OnEventAfterGameSaveCompleted;
        }
    }

    private void OnHigherSelectable()
    {
        if (!AllowKeyboardInput) return;

        // Navigation stops at the first and last button and does not wrap. With three buttons the
        // index stays within 0 to 2.
        if (CurrentButtonIndex > 0)
        {
            CurrentButtonIndex--;
            EventSystem.current.SetSelectedGameObject(Buttons[CurrentButtonIndex].gameObject);
        }
    }

    private void OnLowerSelectable()
    {
        if (!AllowKeyboardInput) return;

        if (CurrentButtonIndex + 1 < Buttons.Count)
        {
            CurrentButtonIndex++;
            EventSystem.current.SetSelectedGameObject(Buttons[CurrentButtonIndex].gameObject);
        }
    }
    
    private void OnSubmit()
    {
        if (!AllowKeyboardInput) return;

        if (CurrentButtonIndex >= 0 && CurrentButtonIndex < Buttons.Count)
        {
            // Submits the selected button through the event system. Its onClick runs when the
            // button is active and interactable.
            Buttons[CurrentButtonIndex].OnSubmit(new PointerEventData(EventSystem.current));
        }
    }

    public void OnButtonPointerEnter()
    {
        // Hovering with the mouse clears the keyboard highlight. CurrentButtonIndex is kept, so
        // the next arrow input moves on from the last keyboard position.
        EventSystem.current.SetSelectedGameObject(null);
    }
    
    private void ToggleBlur(bool toggle)
    {
        // During a window transition, or while the transition background is up, the blur switches
        // at once; otherwise it fades.
        if (PCWindowTransitionEffect.Instance.IsDuringAnimation || BlockingOverlay.IsTransitionBackgroundActive)
        {
            EventBlurToggled.Invoke(toggle);
        }
        else
        {
            EventBlurFadeToggled.Invoke(toggle);
        }
    }
    
    private void OnCancelButtonDown()
    {
        var shouldSkipClosingWindow = false;
        foreach (var popup in Popups)
        {
            if (!popup.activeSelf) continue;

            // Raycasts on the main canvas are turned back on when a popup is closed, in case they
            // were off while it was open.
            if (!MainCanvasGroup.blocksRaycasts)
            {
                MainCanvasGroup.blocksRaycasts = true;
            }

            popup.SetActive(false);
            shouldSkipClosingWindow = true;
        }

        // A cancel that closed any popup stops here. Only a cancel with no popup open closes the
        // menu.
        if (shouldSkipClosingWindow) return;

        CoreEventAudioSnapshotChanged.Invoke("Default");
        ToggleBlur(false);
        Hide();
    }

    /// <summary>
    /// This is also handed to the tips view model in Initialize as its next-tip callback.
    /// </summary>
    private void SetRandomTipForTipsAndTricksModel()
    {
        TipsAndTricksViewModel.Set(TipsAndTricksController.GetRandomTip());
    }
}
