/*
 * Builds rich-text credits from localization entries and scrolls them upward at a constant speed
 * until the end is reached or the player cancels. Entries are looked up by numbered keys: each
 * main index is tried as a plain credit, then as a header, then as a larger header. The first
 * match decides the font tags used for that entry and for its numbered sub-entries. Enabling the
 * component resets the scroll position and subscribes the pause and loading-screen escape inputs
 * to closing; disabling unsubscribes them and halts scrolling. Update scrolls only between
 * ActivateCredits and StopCredits.
 */
using System.Collections.Generic;
using System.Text;
using Rewired;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using VM;
using PC;
using PC.PCInput;
using I2.Loc;

namespace PC.UI
{
    public class PCUICreditsController : MonoBehaviour
    {
        [SerializeField] private float ScrollSpeed = 40f;
        [SerializeField] private UnityEngine.Events.UnityEvent EventCreditsFinished;
        [SerializeField] private PCCreditsViewModel CreditsViewModel;
        [SerializeField] private Button BackButton;
        /// <summary>
        /// Set by ActivateCredits and cleared by StopCredits and OnDisable; Update drives the
        /// scroll only while it is true.
        /// </summary>
        bool CreditsActive;
        /// <summary>
        /// Set when either counter reaches its 999 cap; while true, every build returns before
        /// writing to its text box.
        /// </summary>
        bool CreditsBroken;

        [SerializeField]
        private ScrollRect CreditsScrollRect;

        [SerializeField]
        private RectTransform CreditsRectTransform;

        [SerializeField]
        VMEventVoid BackToTitleScreenAudioEvent;

        [SerializeField]
        private TextMeshProUGUI VMCreditsTextBox;

        [SerializeField]
        private TextMeshProUGUI OblalorCreditsTextBox;

        private List<PCCreditsCreditModel> CreditsList = new List<PCCreditsCreditModel>();

        [Inject] private IInputManager InputManager;

        private void OnEnable()
        {
            // Puts the content back at vertical anchored position 0 on each enable, so a reopened
            // screen does not resume where it stopped.
            CreditsRectTransform.anchoredPosition = new Vector2(CreditsRectTransform.anchoredPosition.x, 0);
            // Removing before adding keeps exactly one subscription even if OnEnable runs again
            // without OnDisable; removing an absent handler does nothing.
            InputManager.EventPauseMenu -= OnUICancelButtonDown;
            InputManager.EventPauseMenu += OnUICancelButtonDown;
            InputManager.EventLoadingScreenESCHandling -= OnUICancelButtonDown;
            InputManager.EventLoadingScreenESCHandling += OnUICancelButtonDown;
        }

        public void ActivateCredits()
        {
            CreditsActive = true;
        }

        public void StopCredits()
        {
            CreditsActive = false;
        }
        private void OnDisable()
        {
            InputManager.EventPauseMenu -= OnUICancelButtonDown;
            InputManager.EventLoadingScreenESCHandling -= OnUICancelButtonDown;
            CreditsActive = false;
        }

        public void ConstructCreditsFromLocalization(string creditLabel, TextMeshProUGUI destinationBox)
        {
            string CurrentFontTagBegin;
            string CurrentFontTagEnd;
            string CurrentFontTagBegin2;
            string CurrentFontTagEnd2;
            string BeginParagraphBreak;
            string EndParagraphBreak;
            // Key scheme, e.g. label Credits and index 3: Credits/Credits_3 is a plain entry,
            // Credits/Credits_3H a header, Credits/Credits_3HH a larger header, and
            // Credits/Credits_3_2 the second sub-entry.
            string GetCreditsIDLocKey(int i) => $"Credits/{creditLabel}_{i}";
            string GetCreditHeaderIDLocKey(int i) => $"Credits/{creditLabel}_{i}H";
            string GetCreditOmegaHeaderIDLocKey(int i) => $"Credits/{creditLabel}_{i}HH";
            string GetSubcreditIDLocKey(int i, int j) => $"{GetCreditsIDLocKey(i)}_{j}";

            StringBuilder builder = new StringBuilder();
            int mainCounter = 1;
            do 
            {
                string text;
                // The first key form that yields non-empty text picks the styling. A plain entry
                // is set at size 45 with sub-entries at 60. Headers reverse this: the header is
                // set at 90 or 100 and its sub-entries at 45.
                if (LocalizationManager.TryGetTranslation(GetCreditsIDLocKey(mainCounter), out text, true, 0, true) && !text.IsNullOrEmpty())
                {
                    CurrentFontTagBegin = "<font=\"VMKindRegular SDF\"><size=45><color=#BDBFB1>";
                    CurrentFontTagEnd = "</font=\"VMKindRegular SDF\"></size=45></color>";
                    CurrentFontTagBegin2 = "<font=\"VMApocalypse SDF\"><size=60><color=#F2EFE9>";
                    CurrentFontTagEnd2 = $"</font=\"VMApocalypse SDF\"></size=60></color>";
                    BeginParagraphBreak = "\n\n";
                    EndParagraphBreak = "\n";

                }
                else if (LocalizationManager.TryGetTranslation(GetCreditHeaderIDLocKey(mainCounter), out text, true, 0, true) && !text.IsNullOrEmpty())
                {
                    CurrentFontTagBegin = "<font=\"VMApocalypse SDF\"><size=90><color=#F2EFE9></color>";
                    CurrentFontTagEnd = $"</font=\"VMApocalypse SDF\"></size=90></color>";
                    CurrentFontTagBegin2 = "<font=\"VMKindRegular SDF\"><size=45><color=#F2EFE9></color>";
                    CurrentFontTagEnd2 = $"</font=\"VMKindRegular SDF\"></size=45></color>";
                    BeginParagraphBreak = "\n\n\n";
                    EndParagraphBreak = "\n";
                }
                else if (LocalizationManager.TryGetTranslation(GetCreditOmegaHeaderIDLocKey(mainCounter), out text, true, 0, true) && !text.IsNullOrEmpty())
                {
                    CurrentFontTagBegin = "<font=\"VMApocalypse SDF\"><size=100><color=#F2EFE9></color>";
                    CurrentFontTagEnd = $"</font=\"VMApocalypse SDF\"></size=100></color>";
                    CurrentFontTagBegin2 = "<font=\"VMKindRegular SDF\"><size=45><color=#F2EFE9></color>";
                    CurrentFontTagEnd2 = $"</font=\"VMKindRegular SDF\"></size=45></color>";
                    BeginParagraphBreak = "\n\n\n\n";
                    EndParagraphBreak = "\n\n";
                }
                else 
                {
                    // No key form matched this index, so the list ends here; main entries must be
                    // numbered from 1 without gaps, since a gap hides every later entry.
                    break; 
                }

                // A text of exactly <h> writes no line of its own, but its sub-entries are still
                // read and use that entry's styling.
                if (!text.Equals("<h>"))
                {
                    // Example for a plain entry: two newlines, the opening tags, the text, the
                    // closing tags and one newline.
                    builder.Append(BeginParagraphBreak).Append(CurrentFontTagBegin).Append(text).Append(CurrentFontTagEnd).Append(EndParagraphBreak);
                }

                int subCounter = 1;
                do
                {
                    string subtext;
                    // Sub-entries also stop at the first missing or empty key, so they too must be
                    // numbered contiguously from 1.
                    if (!LocalizationManager.TryGetTranslation(GetSubcreditIDLocKey(mainCounter, subCounter), out subtext, true, 0, true) || subtext.IsNullOrEmpty())
                    {
                        break;
                    }

                    builder.Append(CurrentFontTagBegin2).Append(subtext).Append(CurrentFontTagEnd2).Append("\n");

                    subCounter++;
                }while(subCounter <= 999);

                // subCounter only exceeds 999 when all 999 sub-keys existed and the break never
                // fired; a break at any index leaves it at 999 or below.
                if (subCounter > 999)
                {
                    CreditsBroken = true;
                }

                mainCounter++;

            }while(mainCounter <= 999);

            // Likewise, mainCounter reaches 1000 only when every index from 1 to 999 matched one
            // of the key forms.
            if (mainCounter > 999)
            {
                CreditsBroken = true;
            }

            // A broken build leaves the destination box with whatever text it already had.
            if (CreditsBroken)
            {
                CreditsList.Clear();
                return;
            }
            destinationBox.text = builder.ToString();
        }

        public void ConstructCreditsFromLocalization()
        {
            // Each label is built separately into its own box; if the first build hits a cap, the
            // flag stays set and the second build is not written either.
            CreditsList.Clear();
            ConstructCreditsFromLocalization("Credits", VMCreditsTextBox);
            ConstructCreditsFromLocalization("Oblalor", OblalorCreditsTextBox);
        }

        private void Update()
        {
            if (CreditsActive == false)
            {
                return;
            }

            // Velocity is reassigned every frame so the ScrollRect's deceleration cannot slow the
            // scroll; positive y moves the content up, toward verticalNormalizedPosition 0.
            CreditsScrollRect.velocity = new Vector2(0f, ScrollSpeed);

            // The finish event fires on each frame the view sits at the bottom, until StopCredits
            // or disabling clears CreditsActive.
            if (CreditsScrollRect.verticalNormalizedPosition <= 0.0001)
            {
                EventCreditsFinished?.Invoke();
            }
        }

        public void CloseCreditsScreen()
        {
            // Calls are ignored while the component is inactive or disabled, so neither the finish
            // event nor the return sound fires when the screen is not shown.
            if (isActiveAndEnabled)
            {
                EventCreditsFinished?.Invoke();

                if (BackToTitleScreenAudioEvent != null)
                {
                    BackToTitleScreenAudioEvent.Invoke();
                }
            }
        }

        private void OnUICancelButtonDown()
        {
            CloseCreditsScreen();
        }
    }
}
