/*
 * Declares, in one static class, the typed keys for the player's gameplay and video preferences.
 * Each key is built with its own field name.
 */
using VM;

namespace PC
{
    /// <summary>
    /// The keys under which the game keeps the player's preferences (see VMUserPrefsManager), each
    /// typed with the value it holds.
    /// </summary>
    public static class PCUserPrefsKeys
    {
        #region Gameplay

        /// <summary>
        /// Each key's name comes from nameof, so renaming a field also changes the name the key is
        /// built with.
        /// </summary>
        public static readonly UserPrefsKeys<bool> AmPmTimeFormat = new UserPrefsKeys<bool>(nameof(AmPmTimeFormat));
        /// <summary>
        /// Held as an int. Its type parameter fixes which kind of value callers read and write
        /// through it.
        /// </summary>
        public static readonly UserPrefsKeys<int> AutoSaveFrequencyKey = new UserPrefsKeys<int>(nameof(AutoSaveFrequencyKey));
        /// <summary>
        /// Ints named Index hold a position in a list of options rather than a measured value.
        /// </summary>
        public static readonly UserPrefsKeys<int> ButtonColorIndex = new UserPrefsKeys<int>(nameof(ButtonColorIndex));
        /// <summary>
        /// The flag for whether autosaves run, kept apart from their frequency above.
        /// </summary>
        public static readonly UserPrefsKeys<bool> GameplayEnabledAutoSaves = new UserPrefsKeys<bool>(nameof(GameplayEnabledAutoSaves));
        public static readonly UserPrefsKeys<int> GameplayUserInterfaceScaleKeyIndex = new UserPrefsKeys<int>(nameof(GameplayUserInterfaceScaleKeyIndex));
        /// <summary>
        /// Flags whether the player skipped onboarding.
        /// </summary>
        public static readonly UserPrefsKeys<bool> OnboardingSkippedKey = new UserPrefsKeys<bool>(nameof(OnboardingSkippedKey));

        #endregion

        #region Video

        /// <summary>
        /// The fog of war animation setting is held as an int.
        /// </summary>
        public static readonly UserPrefsKeys<int> VideoFogOfWarAnimation = new UserPrefsKeys<int>(nameof(VideoFogOfWarAnimation));
        /// <summary>
        /// Bool keys in this group hold on or off switches for single effects.
        /// </summary>
        public static readonly UserPrefsKeys<bool> VideoGroupAmbientOcclusion = new UserPrefsKeys<bool>(nameof(VideoGroupAmbientOcclusion));
        public static readonly UserPrefsKeys<int> VideoGroupAntiAliasing = new UserPrefsKeys<int>(nameof(VideoGroupAntiAliasing));
        public static readonly UserPrefsKeys<bool> VideoGroupBirds = new UserPrefsKeys<bool>(nameof(VideoGroupBirds));
        public static readonly UserPrefsKeys<bool> VideoGroupBloom = new UserPrefsKeys<bool>(nameof(VideoGroupBloom));
        /// <summary>
        /// Brightness and the draw distances are floats, so they keep values between whole steps.
        /// </summary>
        public static readonly UserPrefsKeys<float> VideoGroupBrightness = new UserPrefsKeys<float>(nameof(VideoGroupBrightness));
        public static readonly UserPrefsKeys<bool> VideoGroupChromaticAberration = new UserPrefsKeys<bool>(nameof(VideoGroupChromaticAberration));
        /// <summary>
        /// FX quality is kept as a pair: an on or off flag plus an index for the chosen level.
        /// Grass quality and water reflections follow the same pattern.
        /// </summary>
        public static readonly UserPrefsKeys<bool> VideoGroupFXQualityEnabled = new UserPrefsKeys<bool>(nameof(VideoGroupFXQualityEnabled));
        public static readonly UserPrefsKeys<int> VideoGroupFXQualityIndex = new UserPrefsKeys<int>(nameof(VideoGroupFXQualityIndex));
        public static readonly UserPrefsKeys<int> VideoGroupFogOfWarSamples = new UserPrefsKeys<int>(nameof(VideoGroupFogOfWarSamples));
        public static readonly UserPrefsKeys<float> VideoGroupFoliageDrawDistance = new UserPrefsKeys<float>(nameof(VideoGroupFoliageDrawDistance));
        public static readonly UserPrefsKeys<bool> VideoGroupGrassQualityEnabled = new UserPrefsKeys<bool>(nameof(VideoGroupGrassQualityEnabled));
        public static readonly UserPrefsKeys<int> VideoGroupGrassQualityIndex = new UserPrefsKeys<int>(nameof(VideoGroupGrassQualityIndex));
        /// <summary>
        /// The shadow resolution is held as an int, apart from the shadows on or off flag.
        /// </summary>
        public static readonly UserPrefsKeys<int> VideoGroupMainLightShadowsResolution = new UserPrefsKeys<int>(nameof(VideoGroupMainLightShadowsResolution));
        public static readonly UserPrefsKeys<float> VideoGroupObjectsDrawDistance = new UserPrefsKeys<float>(nameof(VideoGroupObjectsDrawDistance));
        public static readonly UserPrefsKeys<bool> VideoGroupShadowsEnabled = new UserPrefsKeys<bool>(nameof(VideoGroupShadowsEnabled));
        public static readonly UserPrefsKeys<int> VideoGroupTerrainPixelError = new UserPrefsKeys<int>(nameof(VideoGroupTerrainPixelError));
        public static readonly UserPrefsKeys<int> VideoGroupTextureQuality = new UserPrefsKeys<int>(nameof(VideoGroupTextureQuality));
        /// <summary>
        /// The vsync count is held as an int.
        /// </summary>
        public static readonly UserPrefsKeys<int> VideoGroupVsyncCount = new UserPrefsKeys<int>(nameof(VideoGroupVsyncCount));
        public static readonly UserPrefsKeys<bool> VideoGroupWaterReflectionsEnabled = new UserPrefsKeys<bool>(nameof(VideoGroupWaterReflectionsEnabled));
        public static readonly UserPrefsKeys<int> VideoGroupWaterReflectionsResolution = new UserPrefsKeys<int>(nameof(VideoGroupWaterReflectionsResolution));
        /// <summary>
        /// Weather quality is a float, unlike the int quality indexes above.
        /// </summary>
        public static readonly UserPrefsKeys<float> VideoGroupWeatherQuality = new UserPrefsKeys<float>(nameof(VideoGroupWeatherQuality));
        /// <summary>
        /// Flags whether the cursor is locked.
        /// </summary>
        public static readonly UserPrefsKeys<bool> VideoLockCursor = new UserPrefsKeys<bool>(nameof(VideoLockCursor));
        /// <summary>
        /// Height and width are kept as two separate ints, so a resolution takes both keys.
        /// </summary>
        public static readonly UserPrefsKeys<int> VideoResolutionHeight = new UserPrefsKeys<int>(nameof(VideoResolutionHeight));
        public static readonly UserPrefsKeys<int> VideoResolutionWidth = new UserPrefsKeys<int>(nameof(VideoResolutionWidth));
        /// <summary>
        /// Flags whether video settings were set during the first run.
        /// </summary>
        public static readonly UserPrefsKeys<bool> VideoSettingsSetWhile1stRun = new UserPrefsKeys<bool>(nameof(VideoSettingsSetWhile1stRun));
        /// <summary>
        /// The window mode is held as an int.
        /// </summary>
        public static readonly UserPrefsKeys<int> VideoWindowMode = new UserPrefsKeys<int>(nameof(VideoWindowMode));

        #endregion
    }
}
