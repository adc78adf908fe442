/*
 * Reads and writes the player's gameplay settings through VMUserPrefsManager, falling back to
 * serialized defaults when a camera speed was never saved. Camera speeds are plain floats;
 * language and button colour are choice settings addressed by option index, and the float methods
 * hand choice settings to the index methods, rounding the value. The language is applied to the I2
 * LocalizationManager, saved, and restored when the injector calls Initialize.
 */
using System.Collections.Generic;
using System.Linq;
using I2.Loc;
using UnityEngine;
using VM;
using Zenject;

namespace PC.Settings
{
    /// <summary>
    /// The gameplay settings kept in the player's preferences: camera speeds, the language and the
    /// button colours, with their defaults from data/.
    /// </summary>
    [CreateAssetMenu(fileName = "PCSettingsManager", menuName = "PC/Settings/SettingsManager")]
    public class PCSettingsManager : ScriptableObject
    {
        /// <summary>
        /// Language and LanguageIndex behave the same in every method below.
        /// </summary>
        public enum SettingsType
        {
            CameraMoveSpeed,
            CameraZoomSpeed,
            Language,
            LanguageIndex,
            ButtonColorIndex
        }

        /// <summary>
        /// Each key's name comes from its field name through nameof, so renaming a field changes
        /// the stored key and loses values saved under the old name.
        /// </summary>
        private static readonly UserPrefsKeys<float> CameraMoveSpeedKey = new UserPrefsKeys<float>(nameof(CameraMoveSpeedKey));
        private static readonly UserPrefsKeys<float> CameraZoomSpeedKey = new UserPrefsKeys<float>(nameof(CameraZoomSpeedKey));
        private static readonly UserPrefsKeys<string> LanguageKey = new UserPrefsKeys<string>(nameof(LanguageKey));

        [SerializeField] private float DefaultCameraMoveSpeed = 1f;
        [SerializeField] private float DefaultCameraZoomSpeed = 1f;
        /// <summary>
        /// Read by RestoreDefaut alone; at start the saved language, if any, wins and otherwise the
        /// localization manager keeps its own choice.
        /// </summary>
        [SerializeField] private string DefaultLanguage;

        /// <summary>
        /// Localization keys of the button colour options, in index order.
        /// </summary>
        [SerializeField] private List<string> ButtonColorOptionKeys = new List<string>();

        /// <summary>
        /// Brings back the language the player chose in an earlier session.
        /// </summary>
        [Inject]
        private void Initialize()
        {
            // Without a saved language the localization manager's current language is left as it
            // is.
            if (VMUserPrefsManager.HasKey(LanguageKey))
            {
                LocalizationManager.CurrentLanguage = VMUserPrefsManager.GetValue(LanguageKey);
            }
        }

        public float GetCurrentValue(SettingsType settingsType)
        {
            switch (settingsType)
            {
                case SettingsType.CameraMoveSpeed:
                    // An unsaved speed reads as the serialized default, which is 1 unless changed
                    // in the asset.
                    return VMUserPrefsManager.HasKey(CameraMoveSpeedKey) ? VMUserPrefsManager.GetValue(CameraMoveSpeedKey) : DefaultCameraMoveSpeed;
                case SettingsType.CameraZoomSpeed:
                    return VMUserPrefsManager.HasKey(CameraZoomSpeedKey) ? VMUserPrefsManager.GetValue(CameraZoomSpeedKey) : DefaultCameraZoomSpeed;
                default:
                    // Choice settings report their option index as a float.
                    return GetCurrentOptionIndex(settingsType);
            }
        }

        public void SetValue(float value, SettingsType settingsType)
        {
            switch (settingsType)
            {
                case SettingsType.CameraMoveSpeed:
                    VMUserPrefsManager.SetValue(CameraMoveSpeedKey, value);
                    break;
                case SettingsType.CameraZoomSpeed:
                    VMUserPrefsManager.SetValue(CameraZoomSpeedKey, value);
                    break;
                default:
                    // Choice settings take the value rounded to the nearest index, so 1.6 selects
                    // index 2.
                    SetOptionIndex(Mathf.RoundToInt(value), settingsType);
                    break;
            }
        }

        /// <summary>
        /// The names of the options of a choice setting: the languages, or the translated button colours.
        /// </summary>
        public List<string> GetOptions(SettingsType settingsType)
        {
            switch (settingsType)
            {
                case SettingsType.Language:
                case SettingsType.LanguageIndex:
                    return LocalizationManager.GetAllLanguages();
                case SettingsType.ButtonColorIndex:
                    // Each key is translated at the time of the call, so the names follow the
                    // current language.
                    return ButtonColorOptionKeys.Select(key => key.GetTranslationFromId()).ToList();
                default:
                    // Camera speeds have no options and give an empty list.
                    return new List<string>();
            }
        }

        public int GetCurrentOptionIndex(SettingsType settingsType)
        {
            switch (settingsType)
            {
                case SettingsType.Language:
                case SettingsType.LanguageIndex:
                    // IndexOf gives -1 when the current language is missing from the list; Max
                    // turns that into 0, so the first language shows as selected.
                    return Mathf.Max(0, LocalizationManager.GetAllLanguages().IndexOf(LocalizationManager.CurrentLanguage));
                case SettingsType.ButtonColorIndex:
                    // Read without a HasKey check, unlike the camera speeds.
                    return VMUserPrefsManager.GetValue(PCUserPrefsKeys.ButtonColorIndex);
                default:
                    // Camera speeds come back rounded, so a move speed of 1.4 gives 1. This
                    // default branch and the default branch of GetCurrentValue call each other, so
                    // every enum value must be handled in one of the two switches or the calls
                    // never end.
                    return Mathf.RoundToInt(GetCurrentValue(settingsType));
            }
        }

        public void SetOptionIndex(int index, SettingsType settingsType)
        {
            switch (settingsType)
            {
                case SettingsType.Language:
                case SettingsType.LanguageIndex:
                    var languages = LocalizationManager.GetAllLanguages();
                    // An index outside the list, including -1, changes nothing and saves nothing.
                    if (index >= 0 && index < languages.Count)
                    {
                        SetLanguage(languages[index]);
                    }
                    break;
                case SettingsType.ButtonColorIndex:
                    VMUserPrefsManager.SetValue(PCUserPrefsKeys.ButtonColorIndex, index);
                    break;
                default:
                    // Camera speeds passed as an index return to SetValue as a whole number; the
                    // same pairing rule as in GetCurrentOptionIndex keeps this from looping.
                    SetValue(index, settingsType);
                    break;
            }
        }

        public void RestoreDefaut(SettingsType settingsType)
        {
            switch (settingsType)
            {
                case SettingsType.CameraMoveSpeed:
                    SetValue(DefaultCameraMoveSpeed, settingsType);
                    break;
                case SettingsType.CameraZoomSpeed:
                    SetValue(DefaultCameraZoomSpeed, settingsType);
                    break;
                case SettingsType.ButtonColorIndex:
                    // Index 0 is the first entry of ButtonColorOptionKeys.
                    SetOptionIndex(0, settingsType);
                    break;
                default:
                    // Language and LanguageIndex both end here and restore DefaultLanguage.
                    SetLanguage(DefaultLanguage);
                    break;
            }
        }

        private static void SetLanguage(string language)
        {
            LocalizationManager.CurrentLanguage = language;
            // The saved value is read back from the localization manager after the assignment, so
            // it is whatever language the manager holds at that point.
            VMUserPrefsManager.SetValue(LanguageKey, LocalizationManager.CurrentLanguage);
        }
    }
}
