/*
 * Binds one event choice button to its view model. Set subscribes to the model's suggestion start
 * and end events, and decides from the event's availability table whether the button is usable. It
 * also registers with the parent event view and hooks the window animator. Through those hooks the
 * tooltip is off while the window hides, and once the window has finished showing, the tooltip is
 * visible only while the button is disabled. A suggestion tints a highlight image, records the
 * suggesting leader's tribe on the model and raises EventFocusOnSuggestedChoice.
 */
using I2.Loc;
using VM.MVVM;
using PC.WorldView;
using Sirenix.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

namespace PC.UI
{
    public class PCUIEventChoiceView : MonoBehaviour, IView<PCGameEventChoiceViewModel>
    {
        [SerializeField] private Button Button;
        [SerializeField] private Image ChoiceSuggestion = default;
        [SerializeField] private MVVMBindFixedTooltip Tooltip;
        [SerializeField] private global::PCUIDOTweenEventComponentsAnimator WindowAnimator;
        private PCGameEventChoiceViewModel ViewModel;
        [SerializeField] private PCUIEventView EventView = default;
        [SerializeField, Range(0, 1)] private float SuggestionColorAlpha = 0.7f;
        [SerializeField] public UnityEvent<RectTransform> EventFocusOnSuggestedChoice;

        public void Set(PCGameEventChoiceViewModel viewModel)
        {
            // Must run before ViewModel is replaced, because it compares the new model with the
            // old one to decide whether to move the subscriptions. The model must be non-null,
            // since it is dereferenced here or in SetInteractibility.
            BindToViewModelEvents(viewModel);
            ViewModel = viewModel;
            SetInteractibility();
            if (EventView != null) 
            {
                EventView.RegisterChoiceView(this);
            }

            if(WindowAnimator != null)
            {
                // Removing each handler before adding it keeps repeated Set calls from stacking
                // duplicate handlers.
                WindowAnimator.EventStartSequenceFinished -= SetTooltipInteractableBasedOnButton;
                WindowAnimator.EventStartSequenceFinished += SetTooltipInteractableBasedOnButton;
                WindowAnimator.EventHideSequenceStarted -= DisableTooltip;
                WindowAnimator.EventHideSequenceStarted += DisableTooltip;
            }       
        }

        private void BindToViewModelEvents(PCGameEventChoiceViewModel viewModel)
        {
            // Setting the same model again keeps its existing subscriptions. A different model
            // takes the subscriptions over from the previous one.
            if (viewModel != ViewModel)
            {
                if (ViewModel != null)
                {
                    ViewModel.EventChoiceSuggestionStart -= ShowSuggestion;
                    ViewModel.EventChoiceSuggestionEnd -= HideSuggestion;                 
                }

                viewModel.EventChoiceSuggestionStart += ShowSuggestion;
                viewModel.EventChoiceSuggestionEnd += HideSuggestion;                
            }
            // Any visible suggestion is cleared on every Set, even when the model is unchanged.
            HideSuggestion();
        }

        private void SetInteractibility()
        {
            DisableTooltip();
            bool isActive = false;
            // A choice missing from the availability table counts as unavailable, which leaves the
            // button disabled.
            if(ViewModel.EventViewModel.Event.ChoicesAvailability.ContainsKey(ViewModel.EventChoiceAsset))
            {
                isActive = ViewModel.EventViewModel.Event.ChoicesAvailability[ViewModel.EventChoiceAsset];
            }
            Button.interactable = isActive;
            SetTooltipInteractableBasedOnButton();
        }

        private void SetTooltipInteractableBasedOnButton ()
        {
            Tooltip.SetTooltipVisibility(!Button.interactable);
        }

        private void DisableTooltip ()
        {
            Tooltip.SetTooltipVisibility(false);
        }

        private void ShowSuggestion()
        {
            if (!ChoiceSuggestion)
                return;

            var col = ViewModel.SuggestionColor;
            // Only the RGB channels of the suggestion colour are used. Alpha comes from
            // SuggestionColorAlpha, 0.7 by default.
            ChoiceSuggestion.color = new Color(col.r, col.g, col.b, SuggestionColorAlpha);

            if (ViewModel.SuggestionLeader)
            {
                ViewModel.SetLeaderTribesThatSupportThisChoice(ViewModel.SuggestionLeader.Tribe);
            }

            ChoiceSuggestion.gameObject.SetActive(true);
            // The RectTransform passed on is that of the suggestion image's parent, not of the
            // image itself.
            EventFocusOnSuggestedChoice?.Invoke(ChoiceSuggestion.transform.parent.gameObject.GetComponent<RectTransform>());
        }

        public void DeselectChoice()
        {
            EventSystem.current.SetSelectedGameObject(null);
        }

        private void HideSuggestion()
        {
            if (!ChoiceSuggestion)
                return;

            ChoiceSuggestion.gameObject.SetActive(false);
        }

        private void OnDisable()
        {
            if(WindowAnimator != null)
            {
                WindowAnimator.EventStartSequenceFinished -= SetTooltipInteractableBasedOnButton;
                // Only the animator hooks are dropped here. The view model subscriptions remain
                // until a different model is set.
                WindowAnimator.EventHideSequenceStarted -= DisableTooltip;
            }
        }

    }
}
