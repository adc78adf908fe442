/*
 * Drives the pause menu, saves and loads, settings, the intro, gamepad navigation, the time
 * controls and the main menu through the host's command strings. Each test boots its own host and
 * checks scene objects, dumps and stored user preferences. BootWithPauseMenu and BootWithSettings
 * leave the host with those windows open, and the tests continue from that state. Frame steps
 * placed between key presses let the menus process one press before the next.
 */
using System.IO;
using System.Linq;
using FMODUnity;
using PC.Host;
using PC.PCInput;
using PC.SaveLoad;
using PC.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using VM;
using Xunit;

namespace PC.Tests
{
    /// <summary>
    /// Group A beyond the start: the pause menu, saves, settings, the intro, the time controls and
    /// the main menu, driven as the host drives them.
    /// </summary>
    public class MenusTests
    {
        /// <summary>
        /// Both constants end in a slash so a child name can be appended. The path uses the
        /// controller's name as it stands in the scene.
        /// </summary>
        private const string PauseMenu = "UIRoot/PasueMenuController/Buttons/";
        private const string Settings = "UIRoot/SettingsWindowController/SettingsWindowBase/";

        /// <summary>
        /// Returns a host that has run 60 frames and then had the pause key pressed, so the pause
        /// menu is open.
        /// </summary>
        private static GameHost BootWithPauseMenu()
        {
            var host = GameHost.Boot(TextWriter.Null);
            host.Execute("frames 60");
            host.Execute("key PauseMenu");
            return host;
        }

        private static GameHost BootWithSettings()
        {
            var host = BootWithPauseMenu();
            host.Execute($"click {PauseMenu}Settings");
            return host;
        }

        private static int StructureCount(GameHost host) =>
            host.Context.Container.Resolve<PCBuildingManager>().GetBuiltOrUnderConstructionStructureInstances().Count;

        private static void BuildStructure(GameHost host)
        {
            // Takes the first building that exists and has an asset, and places it at (20, 0, 20)
            // without deducting resources.
            var building = host.Context.Container.Resolve<PCBuildingManager>().Buildings.First(b => b && b.Asset);
            Object.FindObjectOfType<PCWorldObjectController>().CreateNewStructure(building, new Vector3(20f, 0f, 20f), 0, 0, 0f, true, deductResources: false);
        }

        [Fact]
        public void PauseKeyPausesAndBlursTwoDownsSelectTheThirdButtonAndASaveKeepsItShut()
        {
            var host = BootWithPauseMenu();
            var menu = Object.FindObjectOfType<PCUIPauseMenuController>();
            Assert.True(menu.IsShown && host.TimeManager.GetTimePaused);
            host.Execute("frames 1");
            Assert.Contains("BlurCamera", host.Dump("PCUIBackgroundBlurController"));
            // Two LowerSelectable presses with a frame between them must select the third button,
            // QuickLoad. Hovering Exit then clears the selection.
            host.Execute("key LowerSelectable");
            host.Execute("frames 1");
            host.Execute("key LowerSelectable");
            Assert.Equal("QuickLoad", EventSystem.current.currentSelectedGameObject.name);
            host.Execute($"hover {PauseMenu}Exit");
            Assert.Null(EventSystem.current.currentSelectedGameObject);
            host.Execute($"click {PauseMenu}Resume");
            Assert.DoesNotContain("BlurCamera", host.Dump("PCUIBackgroundBlurController"));
            // Opening and closing the menu with a frame between must restore the Default audio
            // snapshot. After a quick save, one pause press must still leave the menu closed.
            host.Execute("key PauseMenu");
            host.Execute("frames 1");
            host.Execute("key PauseMenu");
            Assert.False(menu.IsShown);
            Assert.Equal("Default", Object.FindObjectOfType<PC.Audio.PCAudioManager>().CurrentSnapshotName);
            Object.FindObjectOfType<PCSaveSlotsManager>().SaveQuickSave();
            host.Execute("key PauseMenu");
            Assert.False(menu.IsShown);
        }

        [Fact]
        public void QuickSaveShowsTheIndicatorAndQuickLoadTakesAwayWhatWasBuiltSince()
        {
            var host = BootWithPauseMenu();
            var wood = host.Context.Container.Resolve<PCResourceManager>().GetResource("Wood");
            wood.SetAmount(4);
            var shack = host.Context.Container.Resolve<PCBuildingManager>().GetAllBuildings()["Shack"];
            Object.FindObjectOfType<PCWorldObjectController>().CreateNewStructure(shack, new Vector3(11f, 0f, 11f), 0, 0, 0f, false);
            // The count is taken before the quick save, so the load below must bring it back to
            // this value.
            int structures = StructureCount(host);
            host.Execute($"click {PauseMenu}QuickSave");
            Assert.True(GameHost.Find("UIRoot/PCUISaveIndicatorActivator/SaveAnimationObject").activeSelf);
            host.Execute("frames 2");
            // The save indicator is visible straight after the click and hidden two frames later.
            Assert.False(GameHost.Find("UIRoot/PCUISaveIndicatorActivator/SaveAnimationObject").activeSelf);
            int stock = wood.Amount;
            BuildStructure(host);
            // After the save, a structure is added and the wood is set to 5 below its stock. The
            // load must undo both: once play resumes, the wood is back at stock and the shack's
            // construction still lacks materials.
            wood.SetAmount(stock - 5);
            host.Execute($"click {PauseMenu}QuickLoad");
            Assert.Equal(structures, StructureCount(host));
            host.Execute($"click {PauseMenu}Resume");
            host.Execute("click UIRoot/PCUIResourceTimeView/PlayToggle");
            host.Execute("frames 30");
            Assert.Equal(stock, host.Context.Container.Resolve<PCResourceManager>().GetResource("Wood").Amount);
            Assert.Contains(host.Context.Container.Resolve<PCBuildingManager>().GetBuiltOrUnderConstructionStructureInstances(),
                s => s.GetStructureContent() is PCConstructionCommand construction && (Object)construction.GetBuildableArchetype() == shack && !construction.HasMaterials);
            // With autosaves enabled and one queued, a single frame must show the "Autosaving..."
            // text.
            host.Execute("set PCUserPrefsKeys.GameplayEnabledAutoSaves true");
            Object.FindObjectOfType<PCSaveSlotsManager>().GetState().QueuedAutoSave = true;
            host.Execute("frames 1");
            Assert.Equal("Autosaving...", GameHost.Find("UIRoot/PCUISaveIndicatorActivator/SavingText").GetComponent<TMPro.TMP_Text>().text);
        }

        [Fact]
        public void MainMenuListsTheQuickSaveLoadsItWithThePauseMenuHiddenAndThePauseKeyClosesOnlyTheLoadWindow()
        {
            var host = BootWithPauseMenu();
            host.Execute($"click {PauseMenu}QuickSave");
            host.Execute("frames 2");
            host.Execute($"click {PauseMenu}MainMenu");
            // Going to the main menu deactivates UIRoot and stops the game from being ready to
            // play.
            Assert.False(host.GameManager.IsGameReadyToPlay());
            Assert.False(GameHost.Find("UIRoot").activeSelf);
            // Loading the quick-save slot brings UIRoot back, removes the main menu, and leaves
            // the pause menu hidden.
            host.Execute("click MainMenu/PCUILoadGameWindowControllerForMainMenu/SlotsContainer/QuickSave/MyButton");
            Assert.True(host.GameManager.IsGameReadyToPlay() && GameHost.Find("UIRoot").activeSelf);
            Assert.Null(GameHost.Find("MainMenu"));
            Assert.False(Object.FindObjectOfType<PCUIPauseMenuController>(true).IsShown);
            host.Execute("key PauseMenu");
            host.Execute($"click {PauseMenu}MainMenu");
            // From the main menu's load window, the first pause press closes only that window and
            // the second leaves the main menu active.
            host.Execute("key PauseMenu");
            Assert.False(GameHost.Find("MainMenu/PCUILoadGameWindowControllerForMainMenu").activeSelf);
            host.Execute("key PauseMenu");
            Assert.True(GameHost.Find("MainMenu").activeSelf);
        }

        [Fact]
        public void MainMenuCreditsListTheNamesOfTheDataAndThePauseMenuTipComesFromItsTips()
        {
            var host = BootWithPauseMenu();
            var tip = GameHost.Find("UIRoot/PasueMenuController/TipsAndTricksViewModel").GetComponent<PC.ViewModels.PCTipsAndTricksViewModel>();
            // The tip header must be one of the two headers in the tips data.
            Assert.Contains(tip.TipHeader, new[] { "Roads", "Storage" });
            host.Execute($"click {PauseMenu}MainMenu");
            var credits = GameHost.Find("MainMenu/PCUICreditsController/VMCreditsTextBox").GetComponent<TMPro.TMP_Text>().text;
            Assert.Contains("<color=#F2EFE9>Ada Novak</font", credits);
            var scroll = GameHost.Find("MainMenu/PCUICreditsController/CreditsScrollRect").GetComponent<ScrollRect>();
            host.Execute("frames 60");
            // After 60 frames the credits content must have scrolled above 30 units, and 1200
            // frames later the scroll must have stopped.
            Assert.True(((RectTransform)scroll.content).anchoredPosition.y > 30f);
            host.RunFrames(1200);
            Assert.Equal(Vector2.zero, scroll.velocity);
        }

        [Fact]
        public void VolumeSliderSetsTheBusAndIsStoredWhenTheSettingsHide()
        {
            var host = BootWithSettings();
            var key = new UserPrefsKeys<float>("AudioVolume_AudioMixerGroup_Music", 1f);
            // The new volume is chosen to differ from the stored one: 0.4, or 0.6 when 0.4 is
            // already stored, so the final check proves a write. The bus takes the value at once,
            // but the preference is stored only when the window closes.
            float stored = VMUserPrefsManager.GetValue(key), volume = stored == 0.4f ? 0.6f : 0.4f;
            host.Execute($"type {Settings}AudioSettingsViewModel/RowsContainer/AudioMixerGroup_Music {volume}");
            Assert.Equal(volume, RuntimeManager.GetBus("bus:/Music").Volume);
            Assert.Equal(stored, VMUserPrefsManager.GetValue(key));
            host.Execute("click UIRoot/SettingsWindowController/DefaultGenericButtons/CloseButton/MyButton");
            Assert.Equal(volume, VMUserPrefsManager.GetValue(key));
        }

        [Fact]
        public void LowPresetStoresAntiAliasingOneAndTurnsOnItsTerrainToggle()
        {
            var host = BootWithSettings();
            // Preset 2 is clicked first so that choosing preset 0 is a real change. The low preset
            // must store anti-aliasing 1, set the camera's mode to 1, and turn on terrain toggle
            // 0.
            host.Execute($"click {Settings}VideoSettingsController/PresetToggles/2");
            host.Execute($"click {Settings}VideoSettingsController/PresetToggles/0");
            Assert.Equal(1, VMUserPrefsManager.GetValue(PCUserPrefsKeys.VideoGroupAntiAliasing));
            Assert.True(GameHost.Find(Settings + "VideoSettingsController/TerrainQualityToggles/0").GetComponent<Toggle>().isOn);
            Assert.Equal(1, (int)PC.WorldView.RTS_Camera.Instance.GetComponent<UnityEngine.Rendering.HighDefinition.HDAdditionalCameraData>().antialiasing);
            host.Execute($"click {Settings}VideoSettingsController/TerrainQualityToggles/2");
            // After terrain toggle 2 is picked, restoring defaults must switch terrain toggle 0
            // back on.
            host.Execute($"click {Settings}VideoSettingsController/RestoreDefaultsButton");
            Assert.True(GameHost.Find(Settings + "VideoSettingsController/TerrainQualityToggles/0").GetComponent<Toggle>().isOn);
        }

        [Fact]
        public void ScaleLevelZeroScalesTheReferenceResolutionByItsModifierAndTheAutosaveSliderStoresWholeMinutes()
        {
            var host = BootWithSettings();
            host.Execute($"type {Settings}GameplaySettingsController/UIScaleLevelDropdown 0");
            var scaler = GameHost.Find("UIRoot/CanvasScalers/PCUIDynamicMatchModeCanvasScaler").GetComponent<CanvasScaler>();
            // Scale level 0 must set a reference resolution of 2400 by 1350, which is 1.25 times
            // the default 1920 by 1080 that restoring defaults brings back.
            Assert.Equal(new Vector2(2400f, 1350f), scaler.referenceResolution);
            var autosave = GameHost.Find(Settings + "GameplaySettingsController/AutosaveFrequencySlider").GetComponent<Slider>();
            Assert.Equal(5f, autosave.value);
            host.Execute($"type {Settings}GameplaySettingsController/AutosaveFrequencySlider 10.4");
            // A slider value of 10.4 must be stored as 10 whole minutes and shown as "10 min".
            Assert.Equal(10, VMUserPrefsManager.GetValue(PCUserPrefsKeys.AutoSaveFrequencyKey));
            Assert.Equal("10 min", GameHost.Find(Settings + "GameplaySettingsController/AutosaveFrequencyTextValue").GetComponent<TMPro.TMP_Text>().text);
            host.Execute($"click {Settings}GameplaySettingsController/RestoreDefaultsButton");
            Assert.Equal(new Vector2(1920f, 1080f), scaler.referenceResolution);
        }

        [Fact]
        public void IntroHidesTheUiAndLocksInputUntilItsDelayHasPassedWithTutorialsOnUntilTheTimeStepIsDone()
        {
            var tutorial = GameHost.Build(TextWriter.Null);
            // The first host keeps tutorials on. After 620 frames the UI is still hidden behind
            // the onboarding window, and clicking the window brings back the canvas and gameplay
            // input.
            tutorial.Execute("set Defaults.IntroDelay 100");
            tutorial.GameManager.StartNewGame();
            tutorial.RunFrames(620);
            Assert.False(GameHost.Find("UIRoot").GetComponent<Canvas>().enabled);
            Assert.True(Object.FindObjectOfType<global::UI.PCUIOnboardingWindowController>(true).IsShown);
            tutorial.Execute("click UIRoot/OnboardingWindow");
            Assert.True(GameHost.Find("UIRoot").GetComponent<Canvas>().enabled);
            Assert.Equal(EInputContext.Gameplay, Object.FindObjectOfType<PCInputManager>().CurrentContext);
            var host = GameHost.Build(TextWriter.Null);
            host.Execute("set Defaults.IntroDelay 100");
            host.Execute("set PCUserPrefsKeys.OnboardingSkippedKey true");
            host.GameManager.StartNewGame();
            host.Execute("frames 2");
            var canvas = GameHost.Find("UIRoot").GetComponent<Canvas>();
            var input = Object.FindObjectOfType<PCInputManager>();
            Assert.False(canvas.enabled);
            Assert.Equal(EInputContext.VM_PrologueInput, input.CurrentContext);
            Assert.True(GameHost.Find("UIRoot/PrologueIntroController/CinematicCanvas").activeInHierarchy);
            // With onboarding skipped, the prologue keeps the canvas off and prologue input active
            // until the game tick passes the intro delay of 100. One more frame must restore both.
            while (host.TimeManager.GameCurrentTick <= 100)
            {
                host.RunFrames(1);
            }
            host.RunFrames(1);
            Assert.True(canvas.enabled);
            Assert.Equal(EInputContext.Gameplay, input.CurrentContext);
        }

        [Fact]
        public void JoystickSelectsTheRegionsTopButtonLinksItsNeighboursAndMovesTheCursor()
        {
            var host = GameHost.Boot(TextWriter.Null);
            // The joystick button press comes before the menu opens, so opening it must select
            // Resume.
            host.Execute("key JoystickButton0");
            host.Execute("key PauseMenu");
            host.Execute("frames 1");
            Assert.Equal("Resume", EventSystem.current.currentSelectedGameObject.name);
            var quickSave = GameHost.Find(PauseMenu + "QuickSave").GetComponent<Button>().navigation;
            // QuickSave's navigation must link up to Resume and down to QuickLoad.
            Assert.Equal(("Resume", "QuickLoad"), (quickSave.selectOnUp.name, quickSave.selectOnDown.name));
            host.Execute("key ToggleGamepadCursor");
            var cursor = Object.FindObjectOfType<PCUIGamepadCursor>(true).transform;
            float y = cursor.position.y;
            // With the gamepad cursor on, a vertical input must raise the cursor. Turning the
            // cursor off must give the selection back to Resume after two frames.
            host.Execute("key GamepadCursorVertical");
            Assert.True(cursor.position.y > y);
            host.Execute("key ToggleGamepadCursor");
            host.Execute("frames 2");
            Assert.Equal("Resume", EventSystem.current.currentSelectedGameObject.name);
        }

        [Fact]
        public void FastForwardCyclesTheSpeedsPhaseBarsFollowTheDayAndTheHideKeyHidesTheUi()
        {
            var host = GameHost.Boot(TextWriter.Null);
            // Select is lazy, so the clicks and frame runs happen only when Assert.Equal
            // enumerates the sequence. Each entry is the rounded game time gained over 60 frames
            // after one more fast-forward click. The speeds must be 2, 3 and 4, then wrap back to
            // 2.
            var speeds = Enumerable.Range(0, 4).Select(_ =>
            {
                host.Execute("click UIRoot/PCUIResourceTimeView/FastForwardButton");
                float time = host.TimeManager.GetCurrentTime();
                host.RunFrames(60);
                return Mathf.RoundToInt(host.TimeManager.GetCurrentTime() - time);
            });
            Assert.Equal(new[] { 2, 3, 4, 2 }, speeds);
            var bars = GameHost.Find("UIRoot/PCUIResourceTimeView/TimeSlider/Container").GetComponentsInChildren<PCUIGameTimePhaseBar>();
            // The first three phase bars must be 150, 75 and 75 wide.
            Assert.Equal(new[] { 150f, 75f, 75f }, bars.Take(3).Select(b => b.GetComponent<RectTransform>().rect.width));
            // Each press of the hide key toggles the UI canvas, with a frame between the two
            // presses.
            host.Execute("key UIToggleVisibility");
            Assert.False(GameHost.Find("UIRoot").GetComponent<Canvas>().enabled);
            host.Execute("frames 1");
            host.Execute("key UIToggleVisibility");
            Assert.True(GameHost.Find("UIRoot").GetComponent<Canvas>().enabled);
        }
    }
}
