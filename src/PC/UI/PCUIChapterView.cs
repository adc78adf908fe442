/*
 * Shows a full-screen chapter window whenever the story manager reports a new chapter, and runs
 * its opening and closing transitions. Initialize subscribes HandleChapterGameEvent, which fills
 * the view model, blocks quests and calls Show. Show pauses time, locks camera input and starts
 * the opening animation. BeginFullScreenTransitionAnimationOnClick starts the closing pass, and
 * the next TransitionEndEvent after it runs the final fade.
 */
using PC.Quests;
using PC.SaveLoad;
using PC.StoryChapters;
using PC.TerrainGrid;
using PC.ViewModels;
using UnityEngine;
using UnityEngine.UI;
using VM;
using VM.MVVM;
using Zenject;

namespace PC.UI
{
    public class PCUIChapterView : PCUIViewOverlay
    {
        #region Injects
        
        [Inject] PCStoryChaptersManager StoryManager;
        [Inject] PCQuestManager QuestManager;
        [Inject] PCTerrainGridSelectionController SelectionController;
        [Inject] PCSaveSlotsManager SaveSlotsManager;
        #endregion


        [SerializeField] private PCWindowTransitionEffect WindowTransitionEffect = null;
        [SerializeField] private RawImage TransitionBackground = null;
        [SerializeField] private PCUIChapterViewModel ChapterView = null;
        [SerializeField] private PCUIDOTweenChapterTransitions ChapterTransitionHandler = null;
        [SerializeField] private Canvas ChapterCanvas = null;
        [SerializeField] private VMEventVoid PCUIChapterWindowClosingTransitionStarted;
        /// <summary>
        /// Show clears this and BeginFullScreenTransitionAnimationOnClick sets it, so
        /// BackgroundAndTransitionWindowAlphaHandler ignores the end of the opening transition and
        /// reacts only to the closing one.
        /// </summary>
        public bool IsSecondAnimationStarted = false;
        public void Initialize()
        {
            StoryManager.GetState().EventNonSerializedStoryChapterChanged += HandleChapterGameEvent;
        }
        

        private void HandleChapterGameEvent(PCStoryChapterInstance storyChapter)
        {
            ChapterView.Set(storyChapter);
            QuestManager.GetState().QuestsBlocked = true;
            Show();
            
            if(PCUIController.Instance != null)
            {
                PCUIController.Instance.HideDefaultTooltip();
            }
        }

        /// <summary>
        /// Removing a handler that was never added is a no-op in C#, so this can run even if Show
        /// never did.
        /// </summary>
        public void UnbindFromEvent()
        {
            StoryManager.GetState().EventNonSerializedStoryChapterChanged -= HandleChapterGameEvent;
            WindowTransitionEffect.TransitionEndEvent -= BackgroundAndTransitionWindowAlphaHandler;
        }

        protected override void OnDestroy()
        {
            UnbindFromEvent();
            base.OnDestroy();
        }

        public void HideAndPauseStart()
        {
            TimeManager.SetBeforePauseTime();

            // The context is disabled only if this window activates input contexts and its game
            // object is on the context stack; otherwise the pre-pause time is still recorded and
            // the fade-out still runs.
            if (ActivatesInputContext && InputManager != null && InputManager.ContextStack.Exists(kvp => kvp.Value == gameObject))
            {
                InputManager.DisableInputContext(gameObject);
            }
            ChapterTransitionHandler.AnimateFadeOut();
        }
        
        public override void Show()
        {
            // This handler is added on every Show. It removes itself once the closing transition
            // ends, and UnbindFromEvent removes it on destroy.
            WindowTransitionEffect.TransitionEndEvent += BackgroundAndTransitionWindowAlphaHandler;
            IsSecondAnimationStarted = false;
            DisableInput();
            // The canvas is lifted to this sorting order while the window is open;
            // BeginFullScreenTransitionAnimationOnClick drops it back to 0.
            if (ChapterCanvas.sortingOrder != 800)
            {
                ChapterCanvas.sortingOrder = 800;
            }

            base.Show();

            // Flags the chapter text animation to wait only if auto-saves are enabled in user
            // prefs and the save slots manager has an auto-save queued.
            TriggerAnimationWaitingInChapterWindowIfAutoSaveIsOn();
            const bool IsTransitionPrepeareBackgorund = true;
            PrepareTransitionBackground(IsTransitionPrepeareBackgorund);
            WindowTransitionEffect.ToggleWindowTransition(true);
            ChapterTransitionHandler.MoveInAndFadeAnimationStepOne();
            TimeManager.Pause(true);
        }

        public void BeginFullScreenTransitionAnimationOnClick()
        {
            if (PCUIChapterWindowClosingTransitionStarted != null) PCUIChapterWindowClosingTransitionStarted.Invoke();
            IsSecondAnimationStarted = true;
            ChapterCanvas.sortingOrder = 0;
            // Closing runs the background and window transitions in reverse: false leaves the
            // background object as it is and sets _Revert to 1.
            const bool IsTransitionPrepeareBackgorund = false;
            PrepareTransitionBackground(IsTransitionPrepeareBackgorund);
            WindowTransitionEffect.ToggleWindowTransition(false);
        }
        
        private void BackgroundAndTransitionWindowAlphaHandler()
        {
            if (IsSecondAnimationStarted)
            {
                ChapterTransitionHandler.OnMainWindowTransitionOverFade();
                WindowTransitionEffect.TransitionEndEvent -= BackgroundAndTransitionWindowAlphaHandler;
            }
        }

        private void PrepareTransitionBackground(bool active)
        {
            if (active)
            {
                TransitionBackground.gameObject.SetActive(true);
            }

            TransitionBackground.material.SetFloat("_Revert", (active ? 0 : 1));
        }
        
        
        /// <summary>
        /// Stops the RTS camera reading keyboard and screen-edge input; EnableInput turns both back
        /// on.
        /// </summary>
        private void DisableInput()
        {
            SelectionController.Get_Main_RTS_Camera.useKeyboardInput = false;
            SelectionController.Get_Main_RTS_Camera.useScreenEdgeInput = false;
        }
        
        public void EnableInput()
        {
            SelectionController.Get_Main_RTS_Camera.useKeyboardInput = true;
            SelectionController.Get_Main_RTS_Camera.useScreenEdgeInput = true;
        }

        private bool IsAutoSaveOn()
        {
            // A key that was never stored counts as off. Otherwise the stored value decides, since
            // the editor check returns true.
            if (!VMUserPrefsManager.HasKey<bool>(PCUserPrefsKeys.GameplayEnabledAutoSaves))
               return false;

            if (!CheckIfAutoSavesAreEnabledInEditor()) return false;
            return VMUserPrefsManager.GetValue(PCUserPrefsKeys.GameplayEnabledAutoSaves);
        } 

        private bool CheckIfAutoSavesAreEnabledInEditor()
        {
            return true;
        }
           
        
        private void TriggerAnimationWaitingInChapterWindowIfAutoSaveIsOn()
        {
            PCWindowTransitionEffect.Instance.IsChapterTextDOAnimInProcess = IsAutoSaveOn() && SaveSlotsManager.GetState().HasQueuedAutoSave();
            
        }
    }
}
