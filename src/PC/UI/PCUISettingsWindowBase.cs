/*
 * Drives a settings window. Initialize fills the audio view model from the serialized setting
 * elements, starts the video and gameplay controllers, and maps each toggle to its sound
 * component. While enabled, the window listens to the input manager's up, down and submit events,
 * which move an index through the toggle list, select that toggle in the EventSystem and fire its
 * sound component. Mouse clicks realign the index through SettingChangedByMouse. SaveSettings
 * writes the mixer volumes back to user settings, and is skipped once the application is quitting.
 */
using System;
using System.Collections.Generic;
using PC.Audio;
using PC.UI.Audio;
using PC.ViewModels;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;
using Zenject;

namespace PC.UI
{
    public class PCUISettingsWindowBase : MonoBehaviour
    {
        [Header("Audio Settings Objects")]
        [SerializeField]
        private PCUISettingElement[] AudioSettings;

        [SerializeField]
        private PCAudioSettingsViewModel AudioSettingsViewModel;

        [SerializeField]
        private PCUIVideoSettingsController VideoSettingsController;

        [SerializeField]
        private PCUIGameplaySettingsController GameplaySettingsController;

        /// <summary>
        /// Built in Initialize, with entries only for toggles that carry a PCUISelectableWithSound,
        /// so lookups check ContainsKey first. The navigation handlers read this map, so Initialize
        /// must run before any up, down or submit input.
        /// </summary>
        private Dictionary<Toggle, PCUISelectableWithSound> SelectablesWithSound;

        public UnityEvent EventSettingsActivated;

        /// <summary>
        /// Static, so the quit flag is shared by every window instance; OnApplicationQuit sets it
        /// and Initialize clears it.
        /// </summary>
        private static bool _WasApplicationQuit;

        [Inject]
        private PCInput.IInputManager InputManager;

        [SerializeField]
        private List<Toggle> Toggles = new List<Toggle>();

        /// <summary>
        /// Checked by every keyboard handler; OnEnable and OnButtonPointerExit set it to true.
        /// </summary>
        private bool AllowKeyboardInput = true;

        /// <summary>
        /// Index into Toggles for the keyboard selection, starting at 0. SettingChangedByMouse can
        /// set it to -1 for a toggle not in the list; OnSubmit rejects that, and OnLowerSelectable
        /// then moves it to 0.
        /// </summary>
        private int CurrentToggleIndex;

        public void Initialize()
        {
            _WasApplicationQuit = false;

            InitializeAudioSettings();

            InitializeVideoSettings();

            GameplaySettingsController.Initialize();

            // Recreated on every Initialize, so calling Initialize again rebuilds the map instead
            // of throwing on duplicate keys in Add.
            SelectablesWithSound = new Dictionary<Toggle, PCUISelectableWithSound>();

            for (int i = 0; i < Toggles.Count; i++)
            {
                PCUISelectableWithSound TogWithSound = Toggles[i].GetComponent<PCUISelectableWithSound>();

                if (TogWithSound != null)
                {
                    SelectablesWithSound.Add(Toggles[i], TogWithSound);
                }
            }
        }

        private void OnEnable()
        {
            EventSettingsActivated?.Invoke();
            // Each subscription is removed in OnDisable, so an enable and disable cycle leaves one
            // handler attached.
            InputManager.EventHigherSelectableButtonDown += OnHigherSelectable;
            InputManager.EventLowerSelectableButtonDown += OnLowerSelectable;
            InputManager.EventMainMenuSubmitButtonDown += OnSubmit;
            AllowKeyboardInput = true;
        }

        private void OnDisable()
        {
            InputManager.EventHigherSelectableButtonDown -= OnHigherSelectable;
            InputManager.EventLowerSelectableButtonDown -= OnLowerSelectable;
            InputManager.EventMainMenuSubmitButtonDown -= OnSubmit;
        }

        private void OnDestroy()
        {
            // The video controller is initialized in Initialize, and its references are released
            // only here, when the window is destroyed.
            VideoSettingsController.ClearReferences();
        }

        public void InitializeVideoSettings()
        {
            VideoSettingsController.Initialize();
        }

        /// <summary>
        /// Initializes the audio settings elements of the settings background
        /// </summary>
        public void InitializeAudioSettings()
        {
            // Unity's implicit bool check, so a missing or destroyed view model skips audio setup
            // entirely.
            if (!AudioSettingsViewModel)
            {
                return;
            }

            List<AudioSettingModel> _viewModelData = new List<AudioSettingModel>();

            foreach (PCUISettingElement settingsObjectRef in AudioSettings)
            {
                // Only elements whose SettingObject is a PCAudioMixerGroupData that also passes
                // the if check become models; the others are skipped, so the model list can be
                // shorter than AudioSettings.
                if (settingsObjectRef.SettingObject is PCAudioMixerGroupData mixerGroupData)
                {
                    if (mixerGroupData)
                    {
                        AudioSettingModel _audioSettingModel = new AudioSettingModel()
                        {
                            AudioSettingGroupData = mixerGroupData,
                            AudioSettingNameKey = settingsObjectRef.SettingNameKey,
                        };

                        _viewModelData.Add(_audioSettingModel);
                    }
                }
            }

            // The view model receives the whole list in one Set call, in AudioSettings order.
            AudioSettingsViewModel.Set(_viewModelData);
        }

        public void SaveSettings()
        {
            // no need to save in case of quit. It will throw exceptions because the audio manager will be already uninstalled
            if (!_WasApplicationQuit)
            {
                // if we have a view model for the audio settings, save the values
                if (AudioSettingsViewModel)
                {
                    // Applies the same filter as InitializeAudioSettings and asks the view model
                    // to persist each group's volume.
                    foreach (PCUISettingElement settingsObjectRef in AudioSettings)
                    {
                        if (settingsObjectRef.SettingObject is PCAudioMixerGroupData mixerGroupData)
                        {
                            if (mixerGroupData)
                            {
                                AudioSettingsViewModel.SaveAudioVolumeToUserSettings(mixerGroupData);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Unity calls OnApplicationQuit before OnDisable and OnDestroy, so saves started from
        /// those see the flag already set.
        /// </summary>
        private void OnApplicationQuit()
        {
            _WasApplicationQuit = true;
        }

        private void OnHigherSelectable()
        {
            if (AllowKeyboardInput)
            {
                // Moves up one toggle; at index 0 it does nothing, so the selection never wraps
                // around.
                if (CurrentToggleIndex > 0)
                {
                    CurrentToggleIndex -= 1;
                    Toggle _toggle = Toggles[CurrentToggleIndex];
                    EventSystem.current.SetSelectedGameObject(_toggle.gameObject);
                    if (SelectablesWithSound.ContainsKey(_toggle))
                    {
                        // Fires the same pointer-enter event a hover would, so the toggle's sound
                        // component reacts to keyboard selection as well.
                        SelectablesWithSound[_toggle].InvokeEventSelectablePointerEnter();
                    }
                }
            }
        }

        private void OnLowerSelectable()
        {
            if (AllowKeyboardInput)
            {
                // Stops at the last toggle: with 3 toggles the index goes 0, 1, 2, and further
                // presses are ignored.
                if (CurrentToggleIndex + 1 < Toggles.Count)
                {
                    CurrentToggleIndex += 1;
                    Toggle _toggle = Toggles[CurrentToggleIndex];
                    EventSystem.current.SetSelectedGameObject(_toggle.gameObject);
                    if (SelectablesWithSound.ContainsKey(_toggle))
                    {
                        SelectablesWithSound[_toggle].InvokeEventSelectablePointerEnter();
                    }
                }
            }
        }

        public void SettingChangedByMouse(Toggle sender)
        {
            // IndexOf returns -1 when sender is not in Toggles; CurrentToggleIndex describes how
            // the handlers treat that value.
            CurrentToggleIndex = Toggles.IndexOf(sender);
        }

        private void OnSubmit()
        {
            if (AllowKeyboardInput)
            {
                // This range check rejects the -1 that a mouse click on an unlisted toggle can
                // leave.
                if (CurrentToggleIndex >= 0 && CurrentToggleIndex < Toggles.Count)
                {
                    Toggle _toggle = Toggles[CurrentToggleIndex];
                    EventSystem.current.SetSelectedGameObject(_toggle.gameObject);
                    // Submits the toggle directly, flipping it as a click would, then forwards
                    // submit to its sound component with null event data.
                    _toggle.OnSubmit(new PointerEventData(EventSystem.current));
                    if (SelectablesWithSound.ContainsKey(_toggle))
                    {
                        SelectablesWithSound[_toggle].OnSubmit(null);
                    }
                }
            }
        }

        public void OnButtonPointerEnter()
        {
            // Clears the EventSystem selection when the pointer enters a button;
            // CurrentToggleIndex is kept, so the next key press continues from it.
            EventSystem.current.SetSelectedGameObject(null);
        }

        public void OnButtonPointerExit()
        {
            AllowKeyboardInput = true;
        }
    }
}
