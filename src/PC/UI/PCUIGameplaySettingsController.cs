/*
 * Fills the gameplay settings panel's controls from stored values and writes user changes back.
 * Values come from two places: PCSettingsManager for camera move speed, zoom speed, language and
 * button color options, and VMUserPrefsManager keys for UI scale, tutorial, autosave, time format
 * and button color index. Each enable starts a coroutine that waits until the end of the frame and
 * then sets every slider, toggle and dropdown through the WithoutNotify setters, so filling the
 * panel does not fire the On... handlers that save values. Those public handlers store a change
 * and refresh the matching label. OnRestoreDefaults resets all settings types, then re-applies and
 * re-reads each control.
 */
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using PC.Extensions;
using PC.Settings;
using PC.SaveLoad;
using I2.Loc;
using VM;
using Sirenix.OdinInspector;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using Rewired;

namespace PC.UI
{
    /// <summary>
    /// Toggle lists are addressed by index: for autosave and time format, index 1 means on or
    /// AM/PM, while for tutorials index 0 means onboarding skipped.
    /// </summary>
    public class PCUIGameplaySettingsController : MonoBehaviour
    {
        #region Properties

        [SerializeField]
        public TMP_Dropdown UIScaleLevelDropdown;
        
        [SerializeField]
        public PCUIScaleLevelDefinitionSet ScaleLevelDefinitionSet;

        [SerializeField]
        public PCUIEventUiScaleDefinition EventUiScaleChanged;

        [SerializeField]
        public Slider CameraSpeedSlider;

        [SerializeField]
        public TextMeshProUGUI CameraSpeedTextValue;
        
        [SerializeField]
        public Slider ZoomSpeedSlider;

        [SerializeField]
        public TextMeshProUGUI ZoomSpeedTextValue;

        [SerializeField]
        public TMP_Dropdown LanguageDropdown;

        [SerializeField] public List<Toggle> TutorialToggles = new List<Toggle>();

        [SerializeField] public List<Toggle> AutosaveToggles = new List<Toggle>();

        [SerializeField]
        public Slider AutosaveFrequencySlider;
        
        [SerializeField]
        public TextMeshProUGUI AutosaveFrequencyTextValue;
        
        /// <summary>
        /// Dropdown position used when no usable saved UI scale index exists; it is applied only if
        /// the definition set has more entries than this value.
        /// </summary>
        [SerializeField]
        public int DefaultScaleIndex = 1;

        [SerializeField]
        public List<Toggle> TimeFormatToggles;
            
        [SerializeField]
        public TMP_Dropdown ButtonColorDropdown;

        #endregion
        
        #region Injection

        [Inject]
        private PCSettingsManager SettingsManager;

        [Inject]
        private PCDefaults Defaults;

        [Inject]
        PCUITextStylesController TextStylesController = null;

        [Inject]
        PCSaveSlotsManager SaveSlotsManager = null;

        #endregion

        #region Unity

        /// <summary>
        /// Each enable runs a fresh initialization pass and subscribes the scale dropdown rebuild
        /// to the localization event; OnDisable removes the same handler, so enable and disable
        /// pairs leave at most one subscription.
        /// </summary>
        private void OnEnable()
        {
            StartCoroutine(LateInitialize());
            LocalizationManager.OnLocalizeEvent += InitializeSupportedWindowModesListForDropdown;
        }

        private void OnDisable()
        {
            LocalizationManager.OnLocalizeEvent -= InitializeSupportedWindowModesListForDropdown;
        }

        /// <summary>
        /// Waits for the end of the current frame, then fills all controls; labels read the
        /// settings source directly, not the sliders, so their order relative to the sliders does
        /// not change the text.
        /// </summary>
        private IEnumerator LateInitialize()
        {
            yield return new WaitForEndOfFrame();
            InitializeCameraSpeedSlider();
            UpdateCameraSpeedPercentageText();
            InitializeZoomSpeedSlider();
            UpdateZoomSpeedPercentageText();
            InitializeAutosaveFrequencySlider();
            UpdateAutosaveFrequencyValueText();
            InitializeTimeFormatToggles();

            InitializeSupportedWindowModesListForDropdown();
            InitializeTutorialToggles();
            InitializeLanguageDropdown();
            InitializeAutosaveToggles();
            InitializeButtonColorDropdown();
        }

        #endregion

        #region Text

        private void UpdateZoomSpeedPercentageText()
        {
            UpdateSettingTypePercentageText(ZoomSpeedTextValue, PCSettingsManager.SettingsType.CameraZoomSpeed);
        }

        #endregion

        /// <summary>
        /// Re-fills only the scale and language dropdowns and the tutorial and autosave toggles;
        /// sliders, labels, time format and button color are not touched.
        /// </summary>
        public void Initialize()
        {
            InitializeSupportedWindowModesListForDropdown();
            InitializeTutorialToggles();
            InitializeLanguageDropdown();
            InitializeAutosaveToggles();
        }

        private void InitializeTimeFormatToggles()
        {
            if(TimeFormatToggles.IsNullOrEmpty()) { return; }
            // A stored true selects toggle 1 (AM/PM) and false selects toggle 0; with no stored
            // key toggle 1 is selected, so AM/PM is the default shown.
            if(VMUserPrefsManager.HasKey(PCUserPrefsKeys.AmPmTimeFormat))
            {
                int toggleIndex = VMUserPrefsManager.GetValue(PCUserPrefsKeys.AmPmTimeFormat) == true ? 1 : 0;
                TimeFormatToggles[toggleIndex].SetIsOnWithoutNotify(true);
            }
            else
            {
                TimeFormatToggles[1].SetIsOnWithoutNotify(true);
            }
        }

        /// <summary>
        /// Options are the SettingName of each definition in list order, so dropdown position N
        /// matches CanvasScalerDefinitions[N]; the saved or default entry is then reselected.
        /// </summary>
        private void InitializeSupportedWindowModesListForDropdown()
        {
            UIScaleLevelDropdown.ClearOptions();
            UIScaleLevelDropdown.AddOptions(ScaleLevelDefinitionSet.CanvasScalerDefinitions.Select(def  => def.SettingName).ToList());
            RefreshScaleDropdownSelectedIndex();
        }

        private void InitializeTutorialToggles()
        {
            if(TutorialToggles.IsNullOrEmpty()) { return; }
            // Inverted mapping: a stored true (onboarding skipped) selects toggle 0 and false
            // selects toggle 1; with no key, toggle 1 is selected.
            if(VMUserPrefsManager.HasKey(PCUserPrefsKeys.OnboardingSkippedKey))
            {
                int toggleIndex = VMUserPrefsManager.GetValue(PCUserPrefsKeys.OnboardingSkippedKey) == true ? 0 : 1;
                TutorialToggles[toggleIndex].SetIsOnWithoutNotify(true);
            }
            else
            {
                TutorialToggles[1].SetIsOnWithoutNotify(true);
            }
        }

        private void InitializeCameraSpeedSlider()
        {
            if(CameraSpeedSlider == null) { return; }

            // The slider receives the raw setting value, and OnCameraSpeedSliderValueChange passes
            // the slider value back unchanged, so both use the same units.
            float speedValue = SettingsManager.GetCurrentValue(PCSettingsManager.SettingsType.CameraMoveSpeed);

            CameraSpeedSlider.SetValueWithoutNotify(speedValue);
        }

        private void UpdateCameraSpeedPercentageText()
        {
            UpdateSettingTypePercentageText(CameraSpeedTextValue, PCSettingsManager.SettingsType.CameraMoveSpeed);
        }
        
        private void UpdateSettingTypePercentageText(TMP_Text textField, PCSettingsManager.SettingsType settingsType)
        {
            if (textField == null) { return; }

            float valueRaw = SettingsManager.GetCurrentValue(settingsType);
            // The value is a fraction shown as a whole-number percent: 1.25 formats as "125 %"
            // under the invariant culture, and removing the space gives "125%".
            textField.text = valueRaw.ToString("P0", CultureInfo.InvariantCulture).Replace(" ", string.Empty);
        }

        private void InitializeZoomSpeedSlider()
        {
            if(ZoomSpeedSlider == null) { return; }

            float speedValue = SettingsManager.GetCurrentValue(PCSettingsManager.SettingsType.CameraZoomSpeed);

            ZoomSpeedSlider.SetValueWithoutNotify(speedValue);
        }

        private void InitializeLanguageDropdown()
        {
            // Options come from the Language type while the selected index comes from the
            // LanguageIndex type; the index is applied only after the option list has been
            // replaced.
            List<string> localizationOptions = SettingsManager.GetOptions(PCSettingsManager.SettingsType.Language);
            int currentLanguageIndex = SettingsManager.GetCurrentOptionIndex(PCSettingsManager.SettingsType.LanguageIndex);

            LanguageDropdown.ClearOptions();
            LanguageDropdown.AddOptions(localizationOptions);

            LanguageDropdown.SetValueWithoutNotify(currentLanguageIndex);
        }
        
        private void InitializeAutosaveToggles()
        {
            if(AutosaveToggles.IsNullOrEmpty()) { return; }

            // A stored true selects toggle 1 (autosave on) and false selects toggle 0; with no key
            // toggle 1 is selected, so autosave shows as enabled by default.
            if(VMUserPrefsManager.HasKey(PCUserPrefsKeys.GameplayEnabledAutoSaves))
            {
                int toggleIndex = VMUserPrefsManager.GetValue(PCUserPrefsKeys.GameplayEnabledAutoSaves) == true ? 1 : 0;
                AutosaveToggles[toggleIndex].SetIsOnWithoutNotify(true);
            }
            else
            {
                AutosaveToggles[1].SetIsOnWithoutNotify(true);
            }
        }

        private void InitializeAutosaveFrequencySlider()
        {
            if (AutosaveFrequencySlider == null) { return; }

            // A stored frequency wins; otherwise Defaults.Data.AutoSaveFrequency is shown without
            // being written to prefs.
            if (VMUserPrefsManager.HasKey(PCUserPrefsKeys.AutoSaveFrequencyKey))
            {
                var storedAutoSaveFrequency = VMUserPrefsManager.GetValue(PCUserPrefsKeys.AutoSaveFrequencyKey);
                AutosaveFrequencySlider.SetValueWithoutNotify(storedAutoSaveFrequency);
            }
            else
            {
                var defaultFrequency = Defaults.Data.AutoSaveFrequency;
                AutosaveFrequencySlider.SetValueWithoutNotify(defaultFrequency);
            }
        }

        private void UpdateAutosaveFrequencyValueText()
        {
            if (AutosaveFrequencyTextValue == null) { return; }

            // Uses the same fallback as the slider and appends the localized minute abbreviation,
            // so a stored 10 shows as "10 " followed by the abbreviation; OnLanguageSelect re-runs
            // this so the abbreviation follows the language.
            var autoSaveFrequencyValue = VMUserPrefsManager.HasKey(PCUserPrefsKeys.AutoSaveFrequencyKey) 
                ? VMUserPrefsManager.GetValue(PCUserPrefsKeys.AutoSaveFrequencyKey) 
                : Defaults.Data.AutoSaveFrequency;
            var minuteAbbreviation = LocalizationExtensionMethods.GetTranslationFromId(LocalizationStaticKeys.TIMEMANAGEMENT_Minute_Abbreviation, null, true, null);
            AutosaveFrequencyTextValue.text = $"{autoSaveFrequencyValue} {minuteAbbreviation}";
        }
        
        private void InitializeButtonColorDropdown()
        {
            if (!ButtonColorDropdown) { return; }
            
            List<string> localizationOptions = SettingsManager.GetOptions(PCSettingsManager.SettingsType.ButtonColorIndex);

            ButtonColorDropdown.ClearOptions();
            ButtonColorDropdown.AddOptions(localizationOptions);

            // With no stored index, 0 is written and the method calls itself once more, so the
            // second pass takes the stored branch and selects entry 0.
            if(VMUserPrefsManager.HasKey(PCUserPrefsKeys.ButtonColorIndex))
            {
                ButtonColorDropdown.SetValueWithoutNotify(VMUserPrefsManager.GetValue(PCUserPrefsKeys.ButtonColorIndex));
            }
            else
            {
                VMUserPrefsManager.SetValue(PCUserPrefsKeys.ButtonColorIndex, 0);
                InitializeButtonColorDropdown();
            }
        }

        /// <summary>
        /// Persists the index first, then resolves it to its definition and raises the scale event;
        /// the dropdown selection itself is not changed here.
        /// </summary>
        public void SetScaleLevel(int scaleLevelIndex)
        {
            VMUserPrefsManager.SetValue(PCUserPrefsKeys.GameplayUserInterfaceScaleKeyIndex, scaleLevelIndex);
            UiScaleDefinition scaleDefinition = ScaleLevelDefinitionSet.CanvasScalerDefinitions[scaleLevelIndex];
            
            SetScaleLevel(scaleDefinition);
        }
        public void SetScaleLevel(UiScaleDefinition scaleDefinition)
        {
            EventUiScaleChanged?.Invoke(scaleDefinition);
        }
        
        private void RefreshScaleDropdownSelectedIndex()
        {
            if(VMUserPrefsManager.HasKey(PCUserPrefsKeys.GameplayUserInterfaceScaleKeyIndex))
            {
                int selectedScaleIndex = VMUserPrefsManager.GetValue(PCUserPrefsKeys.GameplayUserInterfaceScaleKeyIndex);
                // Only a stored index below the definition count is used; a larger one falls
                // through to the default below. IndexOf returns the first equal definition's
                // position, which is the stored index unless the same definition appears earlier
                // in the list.
                if(ScaleLevelDefinitionSet.CanvasScalerDefinitions.Count > selectedScaleIndex)
                {
                    UiScaleDefinition scaleDefinition = ScaleLevelDefinitionSet.CanvasScalerDefinitions[selectedScaleIndex];
                    int dropdownIndex = ScaleLevelDefinitionSet.CanvasScalerDefinitions.IndexOf(scaleDefinition);
                    UIScaleLevelDropdown.SetValueWithoutNotify(dropdownIndex);
                    return;
                }
            }
            
            // fallback for no previously saved value found
            if(ScaleLevelDefinitionSet.CanvasScalerDefinitions.Count > DefaultScaleIndex)
            {
                UIScaleLevelDropdown.SetValueWithoutNotify(DefaultScaleIndex);
            }
        }

        /// <summary>
        /// Every SettingsType value is reset through the manager; then prefs-backed settings get
        /// fixed values through the same handlers the UI calls (scale 1, autosave on, frequency 10,
        /// AM/PM format, button color 0), and each control is re-read from storage.
        /// </summary>
        public void OnRestoreDefaults()
        {
            PCSettingsManager.SettingsType[] types = (PCSettingsManager.SettingsType[])System.Enum.GetValues(typeof(PCSettingsManager.SettingsType));

            foreach (PCSettingsManager.SettingsType type in types)
            {
                SettingsManager.RestoreDefaut(type);
            }

            // video things
            SetScaleLevel(1);
            // SetScaleLevel(1) has just stored index 1, so this selects entry 1 when the
            // definition set has more than one entry.
            RefreshScaleDropdownSelectedIndex();

            // gameplay things
            OnAutosaveToggle(1);
            InitializeAutosaveToggles();

            InitializeLanguageDropdown();

            InitializeCameraSpeedSlider();
            UpdateCameraSpeedPercentageText();

            InitializeZoomSpeedSlider();
            UpdateZoomSpeedPercentageText();

            OnAutosaveFrequencySliderValueChange(10f);
            InitializeAutosaveFrequencySlider();
            UpdateAutosaveFrequencyValueText();

            OnTimeFormatToggle(1);
            InitializeTimeFormatToggles();
            
            OnButtonColorSelect(0);
            InitializeButtonColorDropdown();
        }

        /// <summary>
        /// Toggle 0 stores onboarding skipped as true and toggle 1 stores false, matching the
        /// mapping InitializeTutorialToggles reads back.
        /// </summary>
        public void OnTutorialToggle(int toggleIndex)
        {
            // Indices outside the toggles are rejected.
            if(toggleIndex < 0 || toggleIndex >= TutorialToggles.Count) { return; }
            VMUserPrefsManager.SetValue(PCUserPrefsKeys.OnboardingSkippedKey, toggleIndex == 0);
        }
        
        public void OnCameraSpeedSliderValueChange(float value)
        {
            SettingsManager.SetValue(value, PCSettingsManager.SettingsType.CameraMoveSpeed);
            UpdateCameraSpeedPercentageText();
        }
        
        public void OnZoomSpeedSliderValueChange(float value)
        {
            SettingsManager.SetValue(value, PCSettingsManager.SettingsType.CameraZoomSpeed);
            UpdateZoomSpeedPercentageText();
        }
        
        /// <summary>
        /// Saves the chosen language, then switches the text style sheets to match the current
        /// language code and redraws the autosave label, whose minute abbreviation is localized.
        /// </summary>
        public void OnLanguageSelect(int index)
        {
            SettingsManager.SetOptionIndex(index, PCSettingsManager.SettingsType.Language);

            TextStylesController.SetFontAssetBasedOnCurrentLanguage();
            UpdateAutosaveFrequencyValueText();
        }

        /// <summary>
        /// Toggle 1 stores true (autosave enabled); any other index stores false.
        /// </summary>
        public void OnAutosaveToggle(int toggleIndex)
        {
            VMUserPrefsManager.SetValue(PCUserPrefsKeys.GameplayEnabledAutoSaves, toggleIndex == 1);
        }

        /// <summary>
        /// The slider value is truncated to int, so 12.7 becomes 12, before it goes to the save
        /// slot manager; if the injected manager is missing, an error is logged and nothing is
        /// stored.
        /// </summary>
        public void OnAutosaveFrequencySliderValueChange(float value)
        {
            if (!SaveSlotsManager)
            {
                Debug.LogError("No SaveSlotsManager!");
                return;
            }

            SaveSlotsManager.SetFrequency((int)value);
            UpdateAutosaveFrequencyValueText();
        }

        /// <summary>
        /// Toggle 1 stores true (AM/PM format); any other index stores false.
        /// </summary>
        public void OnTimeFormatToggle(int toggleIndex)
        {
            VMUserPrefsManager.SetValue(PCUserPrefsKeys.AmPmTimeFormat, toggleIndex == 1);
        }
        
        /// <summary>
        /// Stores through the settings manager, while InitializeButtonColorDropdown reads its
        /// selection from the ButtonColorIndex prefs key.
        /// </summary>
        public void OnButtonColorSelect(int index)
        {
            SettingsManager.SetOptionIndex(index, PCSettingsManager.SettingsType.ButtonColorIndex);
        }
    }
}
