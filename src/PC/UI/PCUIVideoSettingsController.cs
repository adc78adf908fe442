/*
 * Runs the video settings panel. It reads each stored graphics preference from VMUserPrefsManager
 * and selects the matching toggle, dropdown entry or slider position. On user input it writes the
 * chosen value back and, when an executor was found, asks PCVideoSettingsExecutor to apply it.
 * Resolution and window mode go through PCVideoManager instead of the preference store. After most
 * changes a row of preset toggles is worked out by checking whether all quality rows agree with
 * one preset level, falling back to the last, custom entry. Initialize must run to locate the
 * executor and subscribe to window mode changes; OnEnable rebuilds the dropdowns and, at the end
 * of that frame, every other control.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using ModestTree;
using PC.Extensions;
using PC.WorldView;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using VM;
using Zenject;

namespace PC.UI
{
    public class PCUIVideoSettingsController : MonoBehaviour
    {
        /// <summary>
        /// Each list is one row of alternative toggles, and the code uses a toggle's position in
        /// its list as the option index. Two-entry rows such as VSync, bloom or birds use 0 for off
        /// and 1 for on. Shadows, VFX, grass and water reflections keep 0 for off and shift quality
        /// levels up by one. Terrain, fog of war and texture rows index their Defaults tables
        /// directly.
        /// </summary>
        [SerializeField] public List<Toggle> VSyncToggles                   = new();
        [SerializeField] public List<Toggle> TerrainQualityToggles          = new();
        [SerializeField] public List<Toggle> FogOfWarQualityToggles         = new();
        [SerializeField] public List<Toggle> FogOfWarAnimationToggles       = new();
        [SerializeField] public List<Toggle> ShadowsQualityToggles          = new();
        [SerializeField] public List<Toggle> WaterQualityToggles            = new();
        [SerializeField] public List<Toggle> WeatherQualityToggles          = new();
        [SerializeField] public List<Toggle> TextureQualityToggles          = new();
        [SerializeField] public List<Toggle> AmbientOcclusionToggles        = new();
        [SerializeField] public List<Toggle> ChromaticAberrationToggles     = new();
        [SerializeField] public List<Toggle> BloomToggles                   = new();
        [SerializeField] public List<Toggle> BirdsToggles                   = new();
        /// <summary>
        /// The final entry stands for a custom mix. Earlier entries are preset levels indexed like
        /// the terrain quality row, so preset i selects terrain, fog of war and texture option i
        /// and option i + 1 of the shifted rows.
        /// </summary>
        [SerializeField] public List<Toggle> PresetToggles                  = new();
        [SerializeField] public List<Toggle> VFXQualityToggles              = new();
        [SerializeField] public List<Toggle> GrassQualityToggles            = new();
        [SerializeField] public List<Toggle> WaterReflectionsQualityToggles = new();
        [SerializeField] public List<Toggle> CursorLockToggles              = new();
        /// <summary>
        /// Injected by Zenject; its Data tables map toggle positions to stored values for terrain
        /// pixel error, fog of war samples, shadow resolution and texture quality.
        /// </summary>
        [Inject]
        private PCDefaults Defaults;
        
        /// <summary>
        /// Found in Initialize and cleared in ClearReferences; while it is null, the setters still
        /// write preferences but nothing is applied.
        /// </summary>
        private PCVideoSettingsExecutor VideoSettingsExecutor;
        /// <summary>
        /// Both lists are filled in the same order as their dropdown options, so a dropdown index
        /// passed to SetResolution or SetWindowMode indexes them directly; they stay null until
        /// OnEnable first builds the dropdowns.
        /// </summary>
        private List<Resolution> SupportedResolutions { get; set; }
        private List<FullScreenMode> SupportedWindowModes { get; set; }

        [SerializeField] public TMP_Dropdown ResolutionDropdown;
        [SerializeField] public TMP_Dropdown WindowModeDropdown;
        
        [SerializeField] public TMP_Dropdown AntiAliasingDropdown;
        
        [SerializeField] public Slider       BrightnessSlider;
        [SerializeField] public Slider       ObjectsDrawDistanceSlider;
        [SerializeField] public Slider       FoliageDrawDistanceSlider;

        [SerializeField] public TextMeshProUGUI BrightnessTextValue;
        [SerializeField] public TextMeshProUGUI ObjectsDrawDistanceTextValue;
        [SerializeField] public TextMeshProUGUI FoliageDrawDistanceTextValue;

        /// <summary>
        /// Sliders run over 0..1 and are mapped onto these bounds with Mathf.Lerp when a value is
        /// stored and Mathf.InverseLerp when it is shown, so a stored brightness of 1 sits at (1 −
        /// (−1)) / (3 − (−1)) = 0.5 on the slider.
        /// </summary>
        private float MinBrightness             = -1f;
        private float MaxBrightness             = 3f;
        private float MinObjectsDrawDistance    = 0.6f;
        private float MaxObjectsDrawDistance    = 2f;
        private float MaxFoliageDrawDistance    = 2f;
        
        /// <summary>
        /// Invoked with false when the panel opens during a game and with true when it closes; the
        /// null checks let the panel work when no event is assigned.
        /// </summary>
        [SerializeField] private PCCoreEventBoolParameter EventBlurToggled;
        
        /// <summary>
        /// Has no initializer, so it stays 0f and the foliage slider maps 0..1 onto 0..2; a stored
        /// value of 1 shows at position 0.5.
        /// </summary>
        private float MinFoliageDrawDistance;

        /// <summary>
        /// Dropdown options are rebuilt before their selections are refreshed, since the refresh
        /// looks up positions in the lists the rebuild fills. The toggles and sliders are synced
        /// later, in LateEnable.
        /// </summary>
        private void OnEnable()
        {
            InitializeSupportedWindowModesListForDropdown();
            InitializeSupportedResolutionsListForDropdown();
            RefreshResolutionDropdownSelection();
            RefreshWindowDropdownSelection();

            StartCoroutine(LateEnable());

            // While a game is running, the camera is flagged as showing the graphics settings view
            // and the blur event is raised with false; OnDisable undoes both under the same check.
            if (PCGameController.isDuringGame)
            {
                RTS_Camera.Instance.IsGraphicSettingsView = true;
                
                if(EventBlurToggled)
                    EventBlurToggled.Invoke(false);
            }
        }

        private void OnDisable()
        {
            if (PCGameController.isDuringGame)
            {
                RTS_Camera.Instance.IsGraphicSettingsView = false;

                if(EventBlurToggled)
                    EventBlurToggled.Invoke(true);
            }
        }

        /// <summary>
        /// Waits until the end of the frame in which the panel was enabled, then reads every stored
        /// preference into the toggles, sliders and anti-aliasing dropdown.
        /// </summary>
        private IEnumerator LateEnable()
        {
            yield return new WaitForEndOfFrame();
            RefreshButtonsAndToggleStates();
        }

        /// <summary>
        /// Re-reads every stored setting into its control without firing change callbacks, so
        /// nothing is written back or applied during the sync. The preset row is evaluated last
        /// because it inspects which toggle is on in the other rows.
        /// </summary>
        private void RefreshButtonsAndToggleStates()
        {
            InitializeAntiAliasingDropdown();

            InitializeTerrainQualityToggles();
            InitializeVsyncToggles();
            InitializeFogOfWarToggles();
            InitializeFogOfWarAnimationToggles();
            InitializeShadowsToggles();
            InitializeWaterToggles();
            InitializeWeatherToggles();
            InitializeTextureToggles();

            InitializeToggles_OnOff(AmbientOcclusionToggles   , PCUserPrefsKeys.VideoGroupAmbientOcclusion);
            InitializeToggles_OnOff(ChromaticAberrationToggles, PCUserPrefsKeys.VideoGroupChromaticAberration);
            InitializeToggles_OnOff(BloomToggles              , PCUserPrefsKeys.VideoGroupBloom);
            InitializeToggles_OnOff(BirdsToggles              , PCUserPrefsKeys.VideoGroupBirds);

            // Each slider is placed at the InverseLerp position of its stored value, or of 1 when
            // unset, and its label shows that same fraction as a percentage.
            InitializeSlider(BrightnessSlider, GetValueForSlider(PCUserPrefsKeys.VideoGroupBrightness,
                MinBrightness, MaxBrightness));
            UpdatePercentageText(BrightnessTextValue, PCUserPrefsKeys.VideoGroupBrightness, MinBrightness, MaxBrightness);

            InitializeSlider(ObjectsDrawDistanceSlider, GetValueForSlider(PCUserPrefsKeys.VideoGroupObjectsDrawDistance,
                    MinObjectsDrawDistance, MaxObjectsDrawDistance));
            UpdatePercentageText(ObjectsDrawDistanceTextValue, PCUserPrefsKeys.VideoGroupObjectsDrawDistance,
                    MinObjectsDrawDistance, MaxObjectsDrawDistance);
            
            InitializeSlider(FoliageDrawDistanceSlider, GetValueForSlider(PCUserPrefsKeys.VideoGroupFoliageDrawDistance,
                    MinFoliageDrawDistance, MaxFoliageDrawDistance));
            UpdatePercentageText(FoliageDrawDistanceTextValue, PCUserPrefsKeys.VideoGroupFoliageDrawDistance,
                    MinFoliageDrawDistance, MaxFoliageDrawDistance);

            InitializeVFXQualityToggles();
            
            InitializeGrassQualityToggles();
            
            InitializeWaterReflectionsQualityToggles();

            InitializeCursorLockToggles();
            
            InitializePresetToggles();
        }

        /// <summary>
        /// Must be called before the setters can apply anything. Removing the handler before adding
        /// it keeps repeated calls from subscribing twice to the static event.
        /// </summary>
        public void Initialize()
        {
            VideoSettingsExecutor = FindObjectOfType<PCVideoSettingsExecutor>();
            PCVideoManager.WindowModeChanged -= HandleWindowModeChanged;
            PCVideoManager.WindowModeChanged += HandleWindowModeChanged;
        }

        /// <summary>
        /// Unsubscribes from the static WindowModeChanged event so the destroyed component is no
        /// longer called, then empties the three dropdowns.
        /// </summary>
        private void OnDestroy()
        {
            ClearReferences();
            ResolutionDropdown.ClearOptions();
            WindowModeDropdown.ClearOptions();
            AntiAliasingDropdown.ClearOptions();
        }

        public void ClearReferences()
        {
            VideoSettingsExecutor = null;
            PCVideoManager.WindowModeChanged -= HandleWindowModeChanged;
        }

        /// <summary>
        /// A window mode change can alter the available resolutions, so the list and its options
        /// are rebuilt before the current resolution is selected again.
        /// </summary>
        private void HandleWindowModeChanged()
        {
            InitializeSupportedResolutionsListForDropdown();
            RefreshResolutionDropdownSelection();
        }

        /// <summary>
        /// Returns until the list has been built. IndexOf uses the struct's value equality, and the
        /// probe carries only the width and height of the current resolution; when no entry is
        /// equal, -1 is passed to the dropdown.
        /// </summary>
        private void RefreshResolutionDropdownSelection()
        {
            if (SupportedResolutions == null) return;

            var currentResolution = PCVideoManager.GetCurrentResolution();
            int currentIndex = SupportedResolutions.IndexOf(new Resolution(){width  = currentResolution.width, height = currentResolution.height});
            ResolutionDropdown.SetValueWithoutNotify(currentIndex);
        }

        /// <summary>
        /// Returns until the window mode list has been built, then selects the position of the
        /// current mode without invoking the dropdown's change handler.
        /// </summary>
        private void RefreshWindowDropdownSelection()
        {
            if (SupportedWindowModes == null) return;

            int currentModeIndex = SupportedWindowModes.IndexOf(PCVideoManager.GetCurrentWindowMode());
            WindowModeDropdown.SetValueWithoutNotify(currentModeIndex);
        }

        /// <summary>
        /// Clearing before adding keeps repeated calls, from OnEnable and from every window mode
        /// change, from appending duplicate entries.
        /// </summary>
        private void InitializeSupportedResolutionsListForDropdown()
        {
            SupportedResolutions = PCVideoManager.GetSupportedResolutions();

            ResolutionDropdown.ClearOptions();
            ResolutionDropdown.AddOptions(SupportedResolutions.Select(ResolutionToString).ToList());
        }

        private void InitializeSupportedWindowModesListForDropdown()
        {
            SupportedWindowModes = PCVideoManager.GetWindowModesPC();

            WindowModeDropdown.ClearOptions();
            WindowModeDropdown.AddOptions(SupportedWindowModes.Select(WindowModeToString).ToList());
        }

        /// <summary>
        /// Builds four options whose positions are the stored anti-aliasing values 0 to 3: a
        /// localized "none" label followed by three fixed method names. With no stored value,
        /// position 3 is selected, the same value OnRestoreDefaults writes.
        /// </summary>
        private void InitializeAntiAliasingDropdown()
        {
            if (AntiAliasingDropdown == null) return;

            AntiAliasingDropdown.ClearOptions();
            AntiAliasingDropdown.AddOptions(new List<string>() { 
                LocalizationStaticKeys.PAUSEMENUVIEW_Settings_None.GetTranslationFromId(), "FAA", 
                "TAA", "SMAA" });

            AntiAliasingDropdown.SetValueWithoutNotify(VMUserPrefsManager.HasKey(
                PCUserPrefsKeys.VideoGroupAntiAliasing) ?VMUserPrefsManager.GetValue(
                PCUserPrefsKeys.VideoGroupAntiAliasing) : 3);
        }

        /// <summary>
        /// Selects the toggle at the position of the stored pixel error within
        /// Defaults.Data.TerrainPixelErrorSettingsValues. The stored int is cast to float to search
        /// that float table, whose entries SetTerrainQuality saves through an int cast. A missing
        /// key, a value not in the table, or a position past the last toggle all fall back to
        /// toggle 1.
        /// </summary>
        private void InitializeTerrainQualityToggles()
        {
            if (TerrainQualityToggles.IsNullOrEmpty()) return;
            
            if (VMUserPrefsManager.HasKey(PCUserPrefsKeys.VideoGroupTerrainPixelError))
            {
                int index = Defaults.Data.TerrainPixelErrorSettingsValues.IndexOf((float)VMUserPrefsManager.GetValue(
                    PCUserPrefsKeys.VideoGroupTerrainPixelError));
                
                if (index >= 0 && index < TerrainQualityToggles.Count)
                {
                    TerrainQualityToggles[index].SetIsOnWithoutNotify(true);
                    return;
                }
            }
            
            TerrainQualityToggles[1].SetIsOnWithoutNotify(true);
        }

        /// <summary>
        /// Any nonzero stored sync count selects toggle 1, zero selects toggle 0, and a missing key
        /// selects toggle 1.
        /// </summary>
        private void InitializeVsyncToggles()
        {
            if (VSyncToggles.IsNullOrEmpty()) return;

            if (VMUserPrefsManager.HasKey(PCUserPrefsKeys.VideoGroupVsyncCount))
            {
                if(VMUserPrefsManager.GetValue(PCUserPrefsKeys.VideoGroupVsyncCount) != 0)
                    VSyncToggles[1].SetIsOnWithoutNotify(true);
                else
                    VSyncToggles[0].SetIsOnWithoutNotify(true);
            }
            else
            {
                VSyncToggles[1].SetIsOnWithoutNotify(true);
            }
        }

        /// <summary>
        /// Looks up the stored sample count in Defaults.Data.FogOfWarSamplesSettingsValues;
        /// missing, unknown or out-of-range values select toggle 1.
        /// </summary>
        private void InitializeFogOfWarToggles()
        {
            if(FogOfWarQualityToggles.IsNullOrEmpty()) return;
            
            if (VMUserPrefsManager.HasKey(PCUserPrefsKeys.VideoGroupFogOfWarSamples))
            {
                int sample = VMUserPrefsManager.GetValue(PCUserPrefsKeys.VideoGroupFogOfWarSamples);
                int index  = Defaults.Data.FogOfWarSamplesSettingsValues.IndexOf(sample);
                
                if (index >= 0 && index < FogOfWarQualityToggles.Count)
                {
                    FogOfWarQualityToggles[index].SetIsOnWithoutNotify(true);
                    return;
                }
            }
            
            FogOfWarQualityToggles[1].SetIsOnWithoutNotify(true);
        }
        
        /// <summary>
        /// A stored value above zero, or a missing key, selects toggle 1; zero or a negative value
        /// selects toggle 0.
        /// </summary>
        private void InitializeFogOfWarAnimationToggles()
        {
            if(FogOfWarAnimationToggles.IsNullOrEmpty()) return;
            
            if (VMUserPrefsManager.HasKey(PCUserPrefsKeys.VideoFogOfWarAnimation))
            {
                if(VMUserPrefsManager.GetValue(PCUserPrefsKeys.VideoFogOfWarAnimation) > 0)
                    FogOfWarAnimationToggles[1].SetIsOnWithoutNotify(true);
                else
                    FogOfWarAnimationToggles[0].SetIsOnWithoutNotify(true);
            }
            else
            {
                FogOfWarAnimationToggles[1].SetIsOnWithoutNotify(true);
            }
        }

        /// <summary>
        /// An explicit stored false for shadows takes priority over the stored resolution and
        /// selects toggle 0. Otherwise the resolution's position in
        /// MainLightShadowResolutionSettingsValues is shifted up by one because toggle 0 is the off
        /// entry, so table position 0 selects toggle 1. Without a match, toggle 2 is selected.
        /// </summary>
        private void InitializeShadowsToggles()
        {
            if(ShadowsQualityToggles.IsNullOrEmpty()) return;

            if (VMUserPrefsManager.HasKey(PCUserPrefsKeys.VideoGroupShadowsEnabled) &&
                !VMUserPrefsManager.GetValue(PCUserPrefsKeys.VideoGroupShadowsEnabled))
            {
                ShadowsQualityToggles[0].SetIsOnWithoutNotify(true);
                return;
            }
            
            if (VMUserPrefsManager.HasKey(PCUserPrefsKeys.VideoGroupMainLightShadowsResolution))
            {
                int index = Defaults.Data.MainLightShadowResolutionSettingsValues.IndexOf(
                    VMUserPrefsManager.GetValue(PCUserPrefsKeys.VideoGroupMainLightShadowsResolution));
                
                if (index >= 0 && index < ShadowsQualityToggles.Count)
                {
                    ShadowsQualityToggles[index + 1].SetIsOnWithoutNotify(true);
                    return;
                }
            }
            
            ShadowsQualityToggles[2].SetIsOnWithoutNotify(true);
        }

        private void InitializeWaterToggles()
        {
        }

        /// <summary>
        /// Stored weather values are looked up in the static PCDefaults.WeatherQuality table and
        /// their position selects the toggle directly; the fallback is toggle 2.
        /// </summary>
        private void InitializeWeatherToggles()
        {
            if(WeatherQualityToggles.IsNullOrEmpty()) return;
            
            if (VMUserPrefsManager.HasKey(PCUserPrefsKeys.VideoGroupWeatherQuality))
            {
                int index = PCDefaults.WeatherQuality.IndexOf(VMUserPrefsManager.GetValue(
                    PCUserPrefsKeys.VideoGroupWeatherQuality));
                
                if (index >= 0 && index < WeatherQualityToggles.Count)
                {
                    WeatherQualityToggles[index].SetIsOnWithoutNotify(true);
                    return;
                }
            }
            
            WeatherQualityToggles[2].SetIsOnWithoutNotify(true);
        }

        /// <summary>
        /// Uses the same lookup as the other table-backed rows, into
        /// Defaults.Data.TextureQualitySettingsValues, falling back to toggle 2.
        /// </summary>
        private void InitializeTextureToggles()
        {
            if(TextureQualityToggles.IsNullOrEmpty()) return;
            
            if (VMUserPrefsManager.HasKey(PCUserPrefsKeys.VideoGroupTextureQuality))
            {
                int index = Defaults.Data.TextureQualitySettingsValues.IndexOf(VMUserPrefsManager.GetValue(
                    PCUserPrefsKeys.VideoGroupTextureQuality));
                
                if (index >= 0 && index < TextureQualityToggles.Count)
                {
                    TextureQualityToggles[index].SetIsOnWithoutNotify(true);
                    return;
                }
            }
            
            TextureQualityToggles[2].SetIsOnWithoutNotify(true);
        }

        /// <summary>
        /// A stored true or a missing key selects toggle 1; a stored false selects toggle 0.
        /// </summary>
        private void InitializeChromaticAberrationToggles()
        {
            if(ChromaticAberrationToggles.IsNullOrEmpty()) return;
            
            if (VMUserPrefsManager.HasKey(PCUserPrefsKeys.VideoGroupChromaticAberration))
            {
                if(VMUserPrefsManager.GetValue(PCUserPrefsKeys.VideoGroupChromaticAberration))
                    ChromaticAberrationToggles[1].SetIsOnWithoutNotify(true);
                else
                    ChromaticAberrationToggles[0].SetIsOnWithoutNotify(true);
            }
            else
            {
                ChromaticAberrationToggles[1].SetIsOnWithoutNotify(true);
            }
        }

        /// <summary>
        /// Shared reader for two-position on/off rows: stored true selects toggle 1, stored false
        /// selects toggle 0, and a missing key selects toggle 1, so these rows default to on.
        /// </summary>
        private static void InitializeToggles_OnOff(List<Toggle> toggles, UserPrefsKeys<bool> key)
        {
            if(toggles.IsNullOrEmpty()) return;

            if (VMUserPrefsManager.HasKey(key))
            {
                if(VMUserPrefsManager.GetValue(key))
                    toggles[1].SetIsOnWithoutNotify(true);
                else
                    toggles[0].SetIsOnWithoutNotify(true);
            }
            else
            {
                toggles[1].SetIsOnWithoutNotify(true);
            }
        }

        /// <summary>
        /// Slider references are optional inspector fields, hence the null check.
        /// SetValueWithoutNotify keeps the slider's change handler from storing the value straight
        /// back.
        /// </summary>
        private void InitializeSlider(Slider sider, float value)
        {
            if(sider == null) return;
            sider.SetValueWithoutNotify(value);
        }
        
        /// <summary>
        /// Returns the slider position for a stored value, treating an unset key as a stored 1.
        /// Mathf.InverseLerp clamps to 0..1, so with bounds 0.6 and 2 a stored 1 gives 0.4 / 1.4 ≈
        /// 0.29, and a stored 3 gives 1.
        /// </summary>
        private static float GetValueForSlider(UserPrefsKeys<float> key, float minValue, float maxValue)
        {
            if (!VMUserPrefsManager.HasKey(key))
                return Mathf.InverseLerp(minValue, maxValue, 1f);
                
            float value = VMUserPrefsManager.GetValue(key);
            return Mathf.InverseLerp(minValue, maxValue, value);
        }

        private void InitializeVFXQualityToggles()
        {
            InitializeToggles_OnOff_Index(VFXQualityToggles, PCUserPrefsKeys.VideoGroupFXQualityEnabled, PCUserPrefsKeys.VideoGroupFXQualityIndex);
        }
        
        private void InitializeGrassQualityToggles()
        {
            InitializeToggles_OnOff_Index(GrassQualityToggles, PCUserPrefsKeys.VideoGroupGrassQualityEnabled, PCUserPrefsKeys.VideoGroupGrassQualityIndex);
        }

        /// <summary>
        /// Reader for rows where toggle 0 means off and toggles 1 onward are quality levels. An
        /// explicit false on the enable key selects toggle 0. Otherwise the stored level plus one
        /// is used, so level 0 selects toggle 1 and level 1 selects toggle 2. A missing level, or
        /// one whose shifted position falls outside 1..Count−1, falls back to toggle 2.
        /// </summary>
        private static void InitializeToggles_OnOff_Index(List<Toggle> toggles, UserPrefsKeys<bool> isEnableKey, UserPrefsKeys<int> indexKey)
        {
            if (toggles.IsNullOrEmpty()) return;
            
            if (VMUserPrefsManager.HasKey(isEnableKey) && !VMUserPrefsManager.GetValue(isEnableKey))
            {   
                //Off
                toggles[0].SetIsOnWithoutNotify(true);
                return;
            }
            
            if (VMUserPrefsManager.HasKey(indexKey))
            {
                int index = VMUserPrefsManager.GetValue(indexKey)+1;
                if (index >= 1 && index < toggles.Count)
                {
                    toggles[index].SetIsOnWithoutNotify(true);
                    return;
                }
            }
            
            //High
            toggles[2].SetIsOnWithoutNotify(true);
        }
        
        /// <summary>
        /// An explicit disable selects toggle 0. Otherwise stored texture sizes 256, 512 and 1024
        /// map to toggles 1, 2 and 3, the reverse of SetUserPrefsWaterReflectionsQuality. Any other
        /// size leaves the index at -1 and falls through to toggle 2, as does a missing key.
        /// </summary>
        private void InitializeWaterReflectionsQualityToggles()
        {
            if (WaterReflectionsQualityToggles.IsNullOrEmpty()) return;
            
            if (VMUserPrefsManager.HasKey(PCUserPrefsKeys.VideoGroupWaterReflectionsEnabled) && 
                !VMUserPrefsManager.GetValue(PCUserPrefsKeys.VideoGroupWaterReflectionsEnabled))
            {
                WaterReflectionsQualityToggles[0].SetIsOnWithoutNotify(true);
                return;
            }
            
            if (VMUserPrefsManager.HasKey(PCUserPrefsKeys.VideoGroupWaterReflectionsResolution))
            {
                int index = -1;
                switch (VMUserPrefsManager.GetValue(PCUserPrefsKeys.VideoGroupWaterReflectionsResolution))
                {
                    case 256:
                        index = 1;
                        break;                    
                    case 512:
                        index = 2;
                        break;
                    case 1024:
                        index = 3;
                        break;
                }

                if (index >= 0 && index < WaterReflectionsQualityToggles.Count)
                {
                    WaterReflectionsQualityToggles[index].SetIsOnWithoutNotify(true);
                    return;
                }
            }
            
            WaterReflectionsQualityToggles[2].SetIsOnWithoutNotify(true);
        }

        /// <summary>
        /// Unlike the other on/off rows, a missing key selects toggle 0, so cursor lock defaults to
        /// off; a stored true selects toggle 1.
        /// </summary>
        private void InitializeCursorLockToggles()
        {
            if (CursorLockToggles.IsNullOrEmpty()) return;

            if (VMUserPrefsManager.HasKey(PCUserPrefsKeys.VideoLockCursor))
            {
                var value = VMUserPrefsManager.GetValue(PCUserPrefsKeys.VideoLockCursor) ? 1 : 0;
                CursorLockToggles[value].SetIsOnWithoutNotify(true);
            }
            else
            {
                CursorLockToggles[0].SetIsOnWithoutNotify(true);
            }
        }
        
        /// <summary>
        /// Produces labels such as "1920 x 1080". The option's position, not its text, links a
        /// dropdown entry back to SupportedResolutions.
        /// </summary>
        private string ResolutionToString(Resolution resolution)
        {
            return $"{resolution.width} x {resolution.height}";
        }

        /// <summary>
        /// Known modes get localized labels. Any other enum name gets a space before each capital
        /// letter and is trimmed, so MaximizedWindow becomes "Maximized Window".
        /// </summary>
        private string WindowModeToString(FullScreenMode screenMode)
        {
            switch (screenMode)
            {
                case FullScreenMode.Windowed:
                    return LocalizationStaticKeys.PAUSEMENUVIEW_Settings_DisplayModeWindowed.GetTranslationFromId();
                case FullScreenMode.FullScreenWindow:
                    return LocalizationStaticKeys.PAUSEMENUVIEW_Settings_DisplayModeFullscreen.GetTranslationFromId();
                case FullScreenMode.ExclusiveFullScreen:
                    return LocalizationStaticKeys.PAUSEMENUVIEW_Settings_DisplayModeExcFulscreen.GetTranslationFromId();
                default:
                    return Regex.Replace(screenMode.ToString(), "([A-Z])", " $1", RegexOptions.Compiled).Trim();
            }
        }

        /// <summary>
        /// The index must be a valid position in SupportedResolutions, whose order matches the
        /// dropdown's options. The resolution is applied first and then saved.
        /// </summary>
        public void SetResolution(int resolutionIndex)
        {
            PCVideoManager.TrySetResolution(SupportedResolutions[resolutionIndex]);
            PCVideoManager.SaveResolutionToUserPrefs(SupportedResolutions[resolutionIndex]);
        }

        /// <summary>
        /// As with resolutions, the dropdown position indexes SupportedWindowModes; the mode is
        /// applied and then saved.
        /// </summary>
        public void SetWindowMode(int modeIndex)
        {
            PCVideoManager.SetWindowMode(SupportedWindowModes[modeIndex]);
            PCVideoManager.SaveWindowModeToUserPrefs(SupportedWindowModes[modeIndex]);
        }

        /// <summary>
        /// Resets display mode and resolution through PCVideoManager. It then writes default values
        /// through the setters, each of which applies settings when the executor exists, and marks
        /// the default toggles. SetRecommendedSettingsIfLowEndDevice may then overwrite the stored
        /// quality values for weaker hardware. RefreshButtonsAndToggleStates runs after that, so
        /// the controls are read back from preferences and show what was finally stored.
        /// </summary>
        public void OnRestoreDefaults()
        {
            PCVideoManager.RestoreDefaults();
            
            RefreshWindowDropdownSelection();
            RefreshResolutionDropdownSelection();
            
            //================== Buttons
            
            SetTerrainQuality(1);
            SetFogOfWarQuality(1);
            ToggleFogOfWarAnimation(1);
            SetShadowsQuality(2);
            SetTextureQuality(2);
            SetAntiAliasingOption(3);

            // All three sliders are reset to a stored value of 1, the same value GetValueForSlider
            // assumes for an unset key.
            SetNewValue(1f, BrightnessTextValue, PCUserPrefsKeys.VideoGroupBrightness, MinBrightness, MaxBrightness);
            SetNewValue(1f, ObjectsDrawDistanceTextValue, PCUserPrefsKeys.VideoGroupObjectsDrawDistance,
                MinObjectsDrawDistance, MaxObjectsDrawDistance);
            SetNewValue(1f, FoliageDrawDistanceTextValue, PCUserPrefsKeys.VideoGroupFoliageDrawDistance,
                MinFoliageDrawDistance, MaxFoliageDrawDistance);
            
            ToggleAmbientOcclusion(true);
            ToggleChromaticAberration(true);
            ToggleBloom(true);
            ToggleBirds(true);
            ToggleLockCursor(false);
            ToggleVsync(1);
            
            //================== Toggles
            
            TerrainQualityToggles[1].SetIsOnWithoutNotify(true);
            FogOfWarQualityToggles[1].SetIsOnWithoutNotify(true);
            FogOfWarAnimationToggles[1].SetIsOnWithoutNotify(true);
            ShadowsQualityToggles[1].SetIsOnWithoutNotify(true);
            TextureQualityToggles[2].SetIsOnWithoutNotify(true);
            WeatherQualityToggles[2].SetIsOnWithoutNotify(true);

            AntiAliasingDropdown.SetValueWithoutNotify(3);

            BrightnessSlider.SetValueWithoutNotify(Mathf.InverseLerp(MinBrightness, MaxBrightness, 1f));
            ObjectsDrawDistanceSlider.SetValueWithoutNotify(Mathf.InverseLerp(MinObjectsDrawDistance, MaxObjectsDrawDistance, 1f));
            FoliageDrawDistanceSlider.SetValueWithoutNotify(Mathf.InverseLerp(MinFoliageDrawDistance, MaxFoliageDrawDistance, 1f));
            
            AmbientOcclusionToggles[1].SetIsOnWithoutNotify(true);
            ChromaticAberrationToggles[1].SetIsOnWithoutNotify(true);
            BloomToggles[1].SetIsOnWithoutNotify(true);
            BirdsToggles[1].SetIsOnWithoutNotify(true);
            VSyncToggles[1].SetIsOnWithoutNotify(true);
            
            // Must follow the default writes so that the hardware-based values replace the
            // defaults rather than being replaced by them.
            SetRecommendedSettingsIfLowEndDevice(Defaults);
            
            RefreshButtonsAndToggleStates();
            
            if(VideoSettingsExecutor != null)
                VideoSettingsExecutor.ApplySettings();
            
            InitializePresetToggles();
        }

        /// <summary>
        /// Accepts only the four dropdown positions. A choice first marks the custom preset and
        /// then the preset row is evaluated again, so a choice that happens to match a preset
        /// switches back to that preset.
        /// </summary>
        public void OnAntiAliasingOptionSelect(int index)
        {
            if (index < 0 || index > 3) return;
            
            SetAntiAliasingOption(index);
            SetCustomPresetToggle();
            InitializePresetToggles();
        }
        
        /// <summary>
        /// Stores the dropdown position itself as the setting value.
        /// </summary>
        private void SetAntiAliasingOption(int index)
        {
            VMUserPrefsManager.SetValue(PCUserPrefsKeys.VideoGroupAntiAliasing, index);
            
            if(VideoSettingsExecutor != null)
                VideoSettingsExecutor.ApplySettings();
        }
        
        /// <summary>
        /// The upper bound is the length of the terrain table, which SetTerrainQuality indexes.
        /// </summary>
        public void OnTerrainQualityToggle(int toggleIndex)
        {
            if (toggleIndex < 0 || toggleIndex >= Defaults.Data.TerrainPixelErrorSettingsValues.Length) return;
            
            SetTerrainQuality(toggleIndex);
            SetCustomPresetToggle();
            InitializePresetToggles();
        }

        /// <summary>
        /// Stores the table entry cast to int.
        /// </summary>
        private void SetTerrainQuality(int settingIndex)
        {
            VMUserPrefsManager.SetValue(PCUserPrefsKeys.VideoGroupTerrainPixelError,
                (int)Defaults.Data.TerrainPixelErrorSettingsValues[settingIndex]);
            
            if(VideoSettingsExecutor != null)
                VideoSettingsExecutor.ApplySettings();
        }

        /// <summary>
        /// Only positions 0 and 1 are accepted, and the position is stored as the sync count. This
        /// row takes no part in preset detection.
        /// </summary>
        public void OnVsyncToggle(int toggleIndex)
        {
            if (toggleIndex < 0 || toggleIndex > 1) return;
            ToggleVsync(toggleIndex);
        }
        
        /// <summary>
        /// Position 1 means locked.
        /// </summary>
        public void OnLockCursorToggle(int toggleIndex)
        {
            if (toggleIndex < 0 || toggleIndex > 1) return;
            ToggleLockCursor(toggleIndex == 1);
        }

        /// <summary>
        /// Goes through the static ApplyStaticSettings, so it does not depend on Initialize having
        /// found an executor instance.
        /// </summary>
        private void ToggleLockCursor(bool toggle)
        {
            VMUserPrefsManager.SetValue(PCUserPrefsKeys.VideoLockCursor, toggle);
            PCVideoSettingsExecutor.ApplyStaticSettings();
        }

        private void ToggleVsync(int toggle)
        {
            VMUserPrefsManager.SetValue(PCUserPrefsKeys.VideoGroupVsyncCount, toggle);
            
            if(VideoSettingsExecutor != null)
                VideoSettingsExecutor.ApplySettings();
        }
        
        /// <summary>
        /// Bounded by the fog of war samples table, which SetFogOfWarQuality indexes.
        /// </summary>
        public void OnFogOfWarQualityToggle(int toggleIndex)
        {
            if (toggleIndex < 0 || toggleIndex >= Defaults.Data.FogOfWarSamplesSettingsValues.Length) return;
            
            SetFogOfWarQuality(toggleIndex);
            SetCustomPresetToggle();
            InitializePresetToggles();
        }

        private void SetFogOfWarQuality(int settingIndex)
        {
            VMUserPrefsManager.SetValue(PCUserPrefsKeys.VideoGroupFogOfWarSamples,
                Defaults.Data.FogOfWarSamplesSettingsValues[settingIndex]);
            
            if(VideoSettingsExecutor != null)
                VideoSettingsExecutor.ApplySettings();
        }
        
        /// <summary>
        /// Stored as 0 or 1; fog of war animation takes no part in preset detection.
        /// </summary>
        public void OnFogOfWarAnimationToggle(int toggleIndex)
        {
            if (toggleIndex < 0 || toggleIndex > 1) return;

            ToggleFogOfWarAnimation(toggleIndex);
        }
        
        private void ToggleFogOfWarAnimation(int toggle)
        {
            VMUserPrefsManager.SetValue(PCUserPrefsKeys.VideoFogOfWarAnimation, toggle);
            
            if(VideoSettingsExecutor != null)
                VideoSettingsExecutor.ApplySettings();
        }

        /// <summary>
        /// The bound is the shadow table length plus one, because position 0 is the off entry.
        /// </summary>
        public void OnShadowsQualityToggle(int toggleIndex)
        {
            if (toggleIndex < 0 || toggleIndex >= (Defaults.Data.MainLightShadowResolutionSettingsValues.Length+1)) return;
            
            SetShadowsQuality(toggleIndex);
            SetCustomPresetToggle();
            InitializePresetToggles();
        }
        
        /// <summary>
        /// Position 0 only stores shadows as disabled and leaves the stored resolution as it was.
        /// Other positions store table entry settingIndex − 1 and enable shadows, so position 2
        /// stores table entry 1.
        /// </summary>
        private void SetShadowsQuality(int settingIndex)
        {
            if(settingIndex == 0)
                VMUserPrefsManager.SetValue(PCUserPrefsKeys.VideoGroupShadowsEnabled, false);
            else
            {
                VMUserPrefsManager.SetValue(PCUserPrefsKeys.VideoGroupMainLightShadowsResolution,
                    Defaults.Data.MainLightShadowResolutionSettingsValues[settingIndex - 1]);
            
                VMUserPrefsManager.SetValue(PCUserPrefsKeys.VideoGroupShadowsEnabled, true);
            }
            
            if(VideoSettingsExecutor != null)
                VideoSettingsExecutor.ApplySettings();
        }
        
        public void OnWaterQualityToggle(int toggleIndex)
        {
        }

        /// <summary>
        /// Bounded by the texture table, which SetTextureQuality indexes.
        /// </summary>
        public void OnTextureQualityToggle(int toggleIndex)
        {
            if (toggleIndex < 0 || toggleIndex >= Defaults.Data.TextureQualitySettingsValues.Length) return;
            
            SetTextureQuality(toggleIndex);
            SetCustomPresetToggle();
            InitializePresetToggles();
        }

        private void SetTextureQuality(int settingIndex)
        {
            VMUserPrefsManager.SetValue(PCUserPrefsKeys.VideoGroupTextureQuality,
                Defaults.Data.TextureQualitySettingsValues[settingIndex]);
            
            if(VideoSettingsExecutor != null)
                VideoSettingsExecutor.ApplySettings();
        }
        
        /// <summary>
        /// The four on/off rows share OnToggle_OnOff, which maps position 1 to true.
        /// </summary>
        public void OnAmbientOcclusionToggle(int toggleIndex)
        {
            OnToggle_OnOff(toggleIndex, PCUserPrefsKeys.VideoGroupAmbientOcclusion);
        }

        private void ToggleAmbientOcclusion(bool toggle)
        {
            Toggle_OnOff(toggle, PCUserPrefsKeys.VideoGroupAmbientOcclusion, VideoSettingsExecutor);
        }
        
        public void OnChromaticAberrationToggle(int toggleIndex)
        {
            OnToggle_OnOff(toggleIndex, PCUserPrefsKeys.VideoGroupChromaticAberration);
        }
        
        private void ToggleChromaticAberration(bool toggle)
        {
            Toggle_OnOff(toggle, PCUserPrefsKeys.VideoGroupChromaticAberration, VideoSettingsExecutor);
        }
        
        public void OnBloomToggle(int toggleIndex)
        {
            OnToggle_OnOff(toggleIndex, PCUserPrefsKeys.VideoGroupBloom);
        }
        
        private void ToggleBloom(bool toggle)
        {
            Toggle_OnOff(toggle, PCUserPrefsKeys.VideoGroupBloom, VideoSettingsExecutor);
        }
        
        public void OnBirdsToggle(int toggleIndex)
        {
            OnToggle_OnOff(toggleIndex, PCUserPrefsKeys.VideoGroupBirds);
        }
        
        private void ToggleBirds(bool toggle)
        {
            Toggle_OnOff(toggle, PCUserPrefsKeys.VideoGroupBirds, VideoSettingsExecutor);
        }

        /// <summary>
        /// Positions other than 0 and 1 are ignored. After the value is stored, the custom preset
        /// is marked and the row evaluated again, as with the quality rows.
        /// </summary>
        public void OnToggle_OnOff(int toggleIndex, UserPrefsKeys<bool> key)
        {
            if (toggleIndex < 0 || toggleIndex > 1) return;

            Toggle_OnOff(toggleIndex == 1, key, VideoSettingsExecutor);
            
            SetCustomPresetToggle();
            InitializePresetToggles();
        }
        
        /// <summary>
        /// Static helper shared by the UI handlers and the restore and preset paths. It writes the
        /// flag and then, if an executor was passed, calls ApplySettings.
        /// </summary>
        private static void Toggle_OnOff(bool toggle, UserPrefsKeys<bool> key, PCVideoSettingsExecutor videoSettingsExecutor)
        {
            VMUserPrefsManager.SetValue(key, toggle);
            
            if(videoSettingsExecutor != null)
                videoSettingsExecutor.ApplySettings();
        }

        /// <summary>
        /// Converts the slider position into a stored value: position 0.75 gives Lerp(−1, 3, 0.75)
        /// = 2. Slider values take no part in preset detection, but the row is still evaluated
        /// again.
        /// </summary>
        public void OnBrightnessValueChanged(float value)
        {
            float newValue = Mathf.Lerp(MinBrightness, MaxBrightness, value);
            SetNewValue(newValue, BrightnessTextValue, PCUserPrefsKeys.VideoGroupBrightness, MinBrightness, MaxBrightness);
            InitializePresetToggles();
        }

        /// <summary>
        /// With bounds 0.6 and 2, slider position 0.5 stores 1.3.
        /// </summary>
        public void OnObjectsDrawDistanceValueChanged(float value)
        {
            float newValue = Mathf.Lerp(MinObjectsDrawDistance, MaxObjectsDrawDistance, value);
            SetNewValue(newValue, ObjectsDrawDistanceTextValue, PCUserPrefsKeys.VideoGroupObjectsDrawDistance,
                MinObjectsDrawDistance, MaxObjectsDrawDistance);
            InitializePresetToggles();
        }
        
        /// <summary>
        /// With a lower bound of 0 and an upper bound of 2, slider position 0.5 stores 1.
        /// </summary>
        public void OnFoliageDrawDistanceValueChanged(float value)
        {
            float newValue = Mathf.Lerp(MinFoliageDrawDistance, MaxFoliageDrawDistance, value);
            SetNewValue(newValue, FoliageDrawDistanceTextValue, PCUserPrefsKeys.VideoGroupFoliageDrawDistance,
                MinFoliageDrawDistance, MaxFoliageDrawDistance);
            InitializePresetToggles();
        }

        /// <summary>
        /// Stores the value, applies it, then refreshes the label, which UpdatePercentageText works
        /// out from the stored value rather than from the slider.
        /// </summary>
        private void SetNewValue(float newValue, TextMeshProUGUI textValueObj, UserPrefsKeys<float> key, 
            float minValue, float maxValue)
        {
            VMUserPrefsManager.SetValue(key, newValue);
            
            if(VideoSettingsExecutor != null)
                VideoSettingsExecutor.ApplySettings();

            UpdatePercentageText(textValueObj, key, minValue, maxValue);
        }

        /// <summary>
        /// Runs the hardware check once per preference store. The flag is written before the check,
        /// and later calls return at once because the flag then reads true. Being static, it can be
        /// called without a panel instance.
        /// </summary>
        public static void SetRecommendedSettingsIf1StRun(PCDefaults defaults)
        {
            if(VMUserPrefsManager.GetValue(PCUserPrefsKeys.VideoSettingsSetWhile1stRun)) return;
            
            VMUserPrefsManager.SetValue(PCUserPrefsKeys.VideoSettingsSetWhile1stRun, true);
            SetRecommendedSettingsIfLowEndDevice(defaults);
        }

        /// <summary>
        /// SystemInfo reports both sizes in megabytes. Less than 7200 MB of RAM or less than 5400
        /// MB of graphics memory selects level 0. Otherwise, less than 14400 MB of RAM selects
        /// level 1, and larger machines keep their stored settings. For example, 16384 MB of RAM
        /// with 4096 MB of graphics memory gets level 0, because the graphics test alone is enough.
        /// </summary>
        private static void SetRecommendedSettingsIfLowEndDevice(PCDefaults defaults)
        {
            int ram = SystemInfo.systemMemorySize;
            int graphicsMemorySize = SystemInfo.graphicsMemorySize;
            
            if (ram < 7200 || graphicsMemorySize < 5400)
            {
                SetGraphicsUserPrefsSettings(defaults, 0);
                return;
            }
            
            if (ram < 14400)
            {
                SetGraphicsUserPrefsSettings(defaults, 1);
            }
        }

        /// <summary>
        /// Writes a whole quality level straight to preferences without touching controls or
        /// applying anything. The level indexes the Defaults tables directly, including the shadow
        /// table, which has no off entry. Anti-aliasing is stored as the level itself. Level 0
        /// turns off the VFX, grass, ambient occlusion, chromatic aberration, bloom and birds flags
        /// but still stores the level index for VFX and grass.
        /// </summary>
        private static void SetGraphicsUserPrefsSettings(PCDefaults defaults, int settingIndex)
        {
            VMUserPrefsManager.SetValue(
                PCUserPrefsKeys.VideoGroupTerrainPixelError,
                (int)defaults.Data.TerrainPixelErrorSettingsValues[settingIndex]);

            VMUserPrefsManager.SetValue(
                PCUserPrefsKeys.VideoGroupFogOfWarSamples,
                defaults.Data.FogOfWarSamplesSettingsValues[settingIndex]);

            VMUserPrefsManager.SetValue(
                PCUserPrefsKeys.VideoGroupMainLightShadowsResolution,
                defaults.Data.MainLightShadowResolutionSettingsValues[settingIndex]);
            VMUserPrefsManager.SetValue(PCUserPrefsKeys.VideoGroupShadowsEnabled, true);
            
            VMUserPrefsManager.SetValue(
                PCUserPrefsKeys.VideoGroupTextureQuality,
                defaults.Data.TextureQualitySettingsValues[settingIndex]);
            
            VMUserPrefsManager.SetValue(
                PCUserPrefsKeys.VideoGroupAntiAliasing,
                settingIndex);
            
            VMUserPrefsManager.SetValue(PCUserPrefsKeys.VideoGroupFXQualityEnabled, settingIndex > 0);
            
            VMUserPrefsManager.SetValue(
                PCUserPrefsKeys.VideoGroupFXQualityIndex,
                settingIndex);
            
            VMUserPrefsManager.SetValue(PCUserPrefsKeys.VideoGroupGrassQualityEnabled, settingIndex > 0);
            
            VMUserPrefsManager.SetValue(
                PCUserPrefsKeys.VideoGroupGrassQualityIndex,
                settingIndex);

            // Level 0 disables water reflections and level 1 stores a 256 resolution.
            SetUserPrefsWaterReflectionsQuality(settingIndex);

            VMUserPrefsManager.SetValue(PCUserPrefsKeys.VideoGroupAmbientOcclusion, settingIndex > 0);
            VMUserPrefsManager.SetValue(PCUserPrefsKeys.VideoGroupChromaticAberration, settingIndex > 0);
            VMUserPrefsManager.SetValue(PCUserPrefsKeys.VideoGroupBloom, settingIndex > 0);
            VMUserPrefsManager.SetValue(PCUserPrefsKeys.VideoGroupBirds, settingIndex > 0);
        }
        
        /// <summary>
        /// Applies preset level toggleIndex to every quality row. Rows backed by a Defaults table
        /// take the level directly, while shadows, VFX, grass, weather and water reflections take
        /// level + 1. Anti-aliasing becomes 3 for any level above 0 and 1 for level 0.
        /// DuringPresetSetup is raised while each setter calls ApplySettings, then cleared before
        /// one final ApplySettings.
        /// </summary>
        public void OnQualityPresetToggle(int toggleIndex)
        {
            if(VideoSettingsExecutor != null)
                VideoSettingsExecutor.DuringPresetSetup = true;
            
            SetTerrainQuality(toggleIndex);
            SetFogOfWarQuality(toggleIndex);
            SetShadowsQuality(toggleIndex + 1);
            SetTextureQuality(toggleIndex);
            
            SetAntiAliasingOption(toggleIndex > 0 ? 3 : 1);

            SetVFXQuality(toggleIndex + 1);
            SetGrassQuality(toggleIndex + 1);
            
            SetWeatherQuality(toggleIndex + 1);
            SetWaterReflectionsQuality(toggleIndex + 1);

            ToggleAmbientOcclusion(toggleIndex > 0);
            ToggleChromaticAberration(toggleIndex > 0);
            ToggleBloom(toggleIndex > 0);
            ToggleBirds(toggleIndex > 0);
            
            //================== Toggles

            TerrainQualityToggles[toggleIndex].SetIsOnWithoutNotify(true);
            // Controls are set without callbacks so their handlers are not re-entered. The fog of
            // war animation row is marked on whatever the level.
            FogOfWarQualityToggles[toggleIndex].SetIsOnWithoutNotify(true);
            FogOfWarAnimationToggles[1].SetIsOnWithoutNotify(true);
            ShadowsQualityToggles[toggleIndex + 1].SetIsOnWithoutNotify(true);
            TextureQualityToggles[toggleIndex].SetIsOnWithoutNotify(true);
            WeatherQualityToggles[toggleIndex + 1].SetIsOnWithoutNotify(true);

            VFXQualityToggles[toggleIndex + 1].SetIsOnWithoutNotify(true);
            GrassQualityToggles[toggleIndex + 1].SetIsOnWithoutNotify(true);

            AntiAliasingDropdown.SetValueWithoutNotify(toggleIndex > 0 ? 3 : 1);
            
            WaterReflectionsQualityToggles[toggleIndex + 1].SetIsOnWithoutNotify(true);

            var onOffToggleIndex = toggleIndex > 0 ? 1 : 0;
            AmbientOcclusionToggles[onOffToggleIndex].SetIsOnWithoutNotify(true);
            ChromaticAberrationToggles[onOffToggleIndex].SetIsOnWithoutNotify(true);
            BloomToggles[onOffToggleIndex].SetIsOnWithoutNotify(true);
            BirdsToggles[onOffToggleIndex].SetIsOnWithoutNotify(true);
            
            if (VideoSettingsExecutor != null)
            {
                VideoSettingsExecutor.DuringPresetSetup = false;
                VideoSettingsExecutor.ApplySettings();
            }
        }

        /// <summary>
        /// Works out the preset from the controls, taking the terrain row's selected position as
        /// the candidate level. Fog of war and texture must sit at the same position; shadows,
        /// weather, VFX and water reflections one higher. The dropdown must be 3 for levels 1 and 2
        /// and 1 for level 0, and the on/off rows off at level 0 and on above it. Any mismatch
        /// selects the last, custom toggle. For example, terrain 1, fog 1, shadows 2, texture 1,
        /// weather 2, dropdown 3, VFX 2, on/off rows on and reflections 2 select preset 1.
        /// </summary>
        private void InitializePresetToggles()
        {
            // FirstOrDefault returns null when no toggle in the row is on, and IndexOf(null) then
            // gives -1 for a list with no null entries.
            int terrainQualityIndex = TerrainQualityToggles.IndexOf(TerrainQualityToggles.FirstOrDefault(t => t.isOn));

            int fogOfWarQualityIndex = FogOfWarQualityToggles.IndexOf(FogOfWarQualityToggles.FirstOrDefault(t => t.isOn));
            
            if (terrainQualityIndex != fogOfWarQualityIndex)
            {
                PresetToggles.Last().SetIsOnWithoutNotify(true);
                return;
            }
            
            int shadowsQualityIndex = ShadowsQualityToggles.IndexOf(ShadowsQualityToggles.FirstOrDefault(t => t.isOn));
            
            if (shadowsQualityIndex-1 != terrainQualityIndex)
            {
                PresetToggles.Last().SetIsOnWithoutNotify(true);
                return;
            }
            
            int textureQualityIndex = TextureQualityToggles.IndexOf(TextureQualityToggles.FirstOrDefault(t => t.isOn));
            
            if (textureQualityIndex != terrainQualityIndex)
            {
                PresetToggles.Last().SetIsOnWithoutNotify(true);
                return;
            }

            int weatherQualityIndex = WeatherQualityToggles.IndexOf(WeatherQualityToggles.FirstOrDefault(t => t.isOn));

            if( weatherQualityIndex-1 != terrainQualityIndex)
            {
                PresetToggles.Last().SetIsOnWithoutNotify(true);
                return;
            }
            
            int antiAliasingIndex = AntiAliasingDropdown.value;
            // && binds tighter than ||, so this reads as two cases: level 1 or 2 needing dropdown
            // 3, or level 0 needing dropdown 1. A level above 2 passes this check with any
            // dropdown value.
            if ((terrainQualityIndex == 1 || terrainQualityIndex == 2) && antiAliasingIndex != 3 || 
                terrainQualityIndex == 0 && antiAliasingIndex != 1)
            {
                PresetToggles.Last().SetIsOnWithoutNotify(true);
                return;
            }
            
            int vfxQualityIndex = VFXQualityToggles.IndexOf(VFXQualityToggles.FirstOrDefault(t => t.isOn));
            
            if (vfxQualityIndex-1 != terrainQualityIndex)
            {
                PresetToggles.Last().SetIsOnWithoutNotify(true);
                return;
            }
            
            int ambientOcclusionIndex = AmbientOcclusionToggles.IndexOf(AmbientOcclusionToggles.FirstOrDefault(t => t.isOn));
            
            if ((terrainQualityIndex == 0 && ambientOcclusionIndex != 0) || (terrainQualityIndex != 0 && ambientOcclusionIndex != 1))
            {
                PresetToggles.Last().SetIsOnWithoutNotify(true);
                return;
            }
            
            int chromaticAberrationIndex = ChromaticAberrationToggles.IndexOf(ChromaticAberrationToggles.FirstOrDefault(t => t.isOn));
            
            if ((terrainQualityIndex == 0 && chromaticAberrationIndex != 0) || (terrainQualityIndex != 0 && chromaticAberrationIndex != 1))
            {
                PresetToggles.Last().SetIsOnWithoutNotify(true);
                return;
            }
            
            int bloomIndex = BloomToggles.IndexOf(BloomToggles.FirstOrDefault(t => t.isOn));
            
            if ((terrainQualityIndex == 0 && bloomIndex != 0) || (terrainQualityIndex != 0 && bloomIndex != 1))
            {
                PresetToggles.Last().SetIsOnWithoutNotify(true);
                return;
            }
            
            int birdsIndex = BirdsToggles.IndexOf(BirdsToggles.FirstOrDefault(t => t.isOn));
            
            if ((terrainQualityIndex == 0 && birdsIndex != 0) || (terrainQualityIndex != 0 && birdsIndex != 1))
            {
                PresetToggles.Last().SetIsOnWithoutNotify(true);
                return;
            }
            
            int waterReflectionsIndex = WaterReflectionsQualityToggles.IndexOf(WaterReflectionsQualityToggles.FirstOrDefault(t => t.isOn));
            
            if (waterReflectionsIndex-1 != terrainQualityIndex)
            {
                PresetToggles.Last().SetIsOnWithoutNotify(true);
                return;
            }

            // The candidate level indexes the preset row directly, so PresetToggles needs more
            // entries than the highest level reached here.
            PresetToggles[terrainQualityIndex].SetIsOnWithoutNotify(true);
        }

        /// <summary>
        /// Turns off the first preset toggle that is on and turns on the last, custom toggle.
        /// PresetToggles must not be empty, since Last throws on an empty sequence.
        /// </summary>
        private void SetCustomPresetToggle()
        {
            var presetToggle = PresetToggles.Find(t => t.isOn);
            
            if(presetToggle != null)
                presetToggle.SetIsOnWithoutNotify(false);
            
            PresetToggles.Last().SetIsOnWithoutNotify(true);
        }
        
        /// <summary>
        /// VFX and grass share OnToggle_OnOffIndex. Unlike the table-backed rows, they do not mark
        /// the custom preset first; they only evaluate the preset row again.
        /// </summary>
        public void OnVFXQualityToggle(int toggleIndex)
        {
            OnToggle_OnOffIndex(toggleIndex, PCUserPrefsKeys.VideoGroupFXQualityEnabled, PCUserPrefsKeys.VideoGroupFXQualityIndex);
        }
        
        public void OnGrassQualityToggle(int toggleIndex)
        {
            OnToggle_OnOffIndex(toggleIndex, PCUserPrefsKeys.VideoGroupGrassQualityEnabled, PCUserPrefsKeys.VideoGroupGrassQualityIndex);
        }

        /// <summary>
        /// Negative positions are ignored.
        /// </summary>
        public void OnToggle_OnOffIndex(int toggleIndex, UserPrefsKeys<bool> enableKey, UserPrefsKeys<int> indexKey)
        {
            if (toggleIndex < 0) return;

            Set_OnOffIndex(toggleIndex, enableKey, indexKey, VideoSettingsExecutor);
            InitializePresetToggles();
        }
        
        private void SetVFXQuality(int index)
        {
            Set_OnOffIndex(index, PCUserPrefsKeys.VideoGroupFXQualityEnabled, PCUserPrefsKeys.VideoGroupFXQualityIndex, VideoSettingsExecutor);
        }
        
        private void SetGrassQuality(int index)
        {
            Set_OnOffIndex(index, PCUserPrefsKeys.VideoGroupGrassQualityEnabled, PCUserPrefsKeys.VideoGroupGrassQualityIndex, VideoSettingsExecutor);
        }
        
        /// <summary>
        /// Position 0 stores the enable flag as false and leaves the stored level unchanged. Any
        /// other position stores level position − 1 and enables the feature, so toggle 2 stores
        /// level 1, which InitializeToggles_OnOff_Index reads back as toggle 2.
        /// </summary>
        private static void Set_OnOffIndex(int settingIndex, UserPrefsKeys<bool> enableKey, UserPrefsKeys<int> indexKey, 
            PCVideoSettingsExecutor videoSettingsExecutor)
        {
            if(settingIndex == 0)
                VMUserPrefsManager.SetValue(enableKey, false);
            else
            {
                VMUserPrefsManager.SetValue(indexKey, settingIndex - 1);
                VMUserPrefsManager.SetValue(enableKey, true);
            }
            
            if(videoSettingsExecutor != null)
                videoSettingsExecutor.ApplySettings();
        }
        
        /// <summary>
        /// Negative positions are ignored; the position indexes PCDefaults.WeatherQuality directly.
        /// </summary>
        public void OnWeatherQualityToggle(int toggleIndex)
        {
            if (toggleIndex < 0) return;
            
            SetWeatherQuality(toggleIndex);
            
            InitializePresetToggles();
        }

        private void SetWeatherQuality(int index)
        {
            VMUserPrefsManager.SetValue(PCUserPrefsKeys.VideoGroupWeatherQuality, PCDefaults.WeatherQuality[index]);
            
            if(VideoSettingsExecutor != null)
                VideoSettingsExecutor.ApplySettings();
        }
        
        /// <summary>
        /// Bounded by the toggle count; position 0 disables reflections.
        /// </summary>
        public void OnWaterReflectionsQualityToggle(int toggleIndex)
        {
            if (toggleIndex < 0 || toggleIndex >= WaterReflectionsQualityToggles.Count) return;
            
            SetWaterReflectionsQuality(toggleIndex);
            
            InitializePresetToggles();
        }

        private void SetWaterReflectionsQuality(int settingIndex)
        {
            SetUserPrefsWaterReflectionsQuality(settingIndex);
            
            if(VideoSettingsExecutor != null)
                VideoSettingsExecutor.ApplySettings();
        }
        
        /// <summary>
        /// Public and static so it can be called without a panel, as SetGraphicsUserPrefsSettings
        /// does. Position 0 only clears the enable flag. Positions 1, 2 and 3 store 256, 512 and
        /// 1024 and enable reflections; any other positive position stores the initial value 1.
        /// </summary>
        public static void SetUserPrefsWaterReflectionsQuality(int settingIndex)
        {
            if (settingIndex == 0)
            {
                VMUserPrefsManager.SetValue(PCUserPrefsKeys.VideoGroupWaterReflectionsEnabled, false);
            }
            else
            {
                int resolution = 1;

                switch (settingIndex)
                {
                    case 1:
                        resolution = 256;
                        break;
                    case 2:
                        resolution = 512;
                        break;
                    case 3:
                        resolution = 1024;
                        break;
                }

                VMUserPrefsManager.SetValue(PCUserPrefsKeys.VideoGroupWaterReflectionsResolution, resolution);
                VMUserPrefsManager.SetValue(PCUserPrefsKeys.VideoGroupWaterReflectionsEnabled, true);
            }
        }
        
        /// <summary>
        /// Shows the slider fraction for the stored value as a whole percentage in the invariant
        /// culture, then removes spaces. A stored brightness of 1 gives 0.5, formatted as "50 %"
        /// and shown as "50%". Nothing happens when the label is null.
        /// </summary>
        private static void UpdatePercentageText(TextMeshProUGUI textValueObj, UserPrefsKeys<float> key, float minValue, float maxValue)
        {
            if(textValueObj == null) return;

            textValueObj.text = GetValueForSlider(key, minValue, maxValue)
                .ToString("P0", System.Globalization.CultureInfo.InvariantCulture)
                .Replace(" ", string.Empty);
        }
    }
}
