using System.IO;
using System.Linq;
using PC.Citizens;
using PC.Host;
using Xunit;

namespace PC.Tests
{
    /// <summary>
    /// What the first wave left of groups A, F and G, driven from the start as the host drives it.
    /// </summary>
    public class LeftoversTests
    {
        private const string PauseMenu = "UIRoot/PasueMenuController/Buttons/";
        private const string DebugTable = "UIRoot/DebugTribeDynamicTableView/";
        private const string Demand = "UIRoot/PCUIDemandsView/NotificationRoot/NotificationPrefab(Clone)/";

        private static string Text(string path) => GameHost.Find(path).GetComponent<TMPro.TMP_Text>().text;

        /// <summary>
        /// CREDITS: the main menu's mods window lists the mods of the player's Mods folder; the load
        /// window that the pause menu opens shows a popup, instead of loading, for a save made with
        /// a mod that is gone; cancel closes the popup.
        /// </summary>
        [Fact]
        public void ModsWindowListsTheModsAndASaveNeedingAMissingOneShowsThePopup()
        {
            var mod = Directory.CreateDirectory(Path.Combine(UnityEngine.Application.persistentDataPath, "Mods", "Sample"));
            var host = GameHost.Boot(TextWriter.Null);
            host.Execute("key PauseMenu");
            host.Execute($"click {PauseMenu}QuickSave");
            host.Execute("frames 2");
            host.Execute($"click {PauseMenu}MainMenu");
            Assert.Equal("Sample", Text("MainMenu/PCModsSelectionView"));
            mod.Delete();
            host = GameHost.Boot(TextWriter.Null);
            host.Execute("key PauseMenu");
            host.Execute($"click {PauseMenu}Load");
            host.Execute("click UIRoot/LoadMenuController/SlotsContainer/QuickSave/MyButton");
            const string popup = "UIRoot/LoadMenuController/Popups/MissingModsPopup";
            Assert.Contains("Sample - Sample", Text(popup));
            host.Execute("key UICancel");
            Assert.False(GameHost.Find(popup).activeSelf);
        }

        /// <summary>
        /// TOOLTIPS: in flag mode the exploration tooltip tells the terrain under the cursor, and
        /// over a deposit the deposit group tooltip lists the amounts of its resources.
        /// </summary>
        [Fact]
        public void FlagModeTooltipsShowTheTerrainAndTheDepositsResources()
        {
            var host = GameHost.Boot(TextWriter.Null);
            host.Execute("world 9 9");
            host.Execute("key MassGathering");
            host.Execute("frames 1");
            const string exploration = "PCExplorationPointsSelectionController/ExplorationSelectionTooltip/View";
            Assert.True(GameHost.Find(exploration).activeInHierarchy);
            Assert.Contains("Terrain: Ground", Text(exploration + "/ContentPrefab(Clone)/DescriptionText"));
            host.Execute("world 21 17");
            host.Execute("frames 1");
            const string resources = "PCDepositGroupSelectionController/DepositGroupTooltip/View/ContentPrefab(Clone)/ResourcesRoot/ResourceIconLabelPrefab(Clone)";
            Assert.True(GameHost.Find(resources).activeInHierarchy);
            Assert.Equal("60", Text(resources + "[0]/Value"));
            Assert.Equal("ResourceAsset_Scrap.Icon", GameHost.Find(resources + "[0]/Icon").GetComponent<UnityEngine.UI.Image>().sprite.name);
        }

        /// <summary>
        /// WIDGETS: the tooltip of a relation line shows the relation before and after its change on
        /// the double slider, with a bar at each of the relation brackets.
        /// </summary>
        [Fact]
        public void RelationTooltipsDoubleSliderShowsTheChangeAndTheBrackets()
        {
            var host = GameHost.Boot(TextWriter.Null);
            host.Execute("click UIRoot/DebugTribeDynamicTableView");
            host.Execute($"click {DebugTable}UpdateRelationsChanges");
            host.Execute("hover UIRoot/PCUITribesRelationsView/RelationsLinesRoot/RelationLine(Clone)");
            host.Execute("frames 60");
            const string slider = "UIRoot/PCUITribesRelationsView/OverHoverRelationRoot/RelationLine(Clone)/View/ContentPrefab(Clone)/ProgressBar/";
            Assert.True(GameHost.Find(slider).activeInHierarchy);
            Assert.Equal(0.5f, GameHost.Find(slider + "MainSlider").GetComponent<UnityEngine.UI.Slider>().value);
            Assert.Equal(0.53f, GameHost.Find(slider + "SecondarySlider").GetComponent<UnityEngine.UI.Slider>().value, 3);
            Assert.Equal(4, GameHost.Find(slider + "BarsRoot").transform.childCount);
            Assert.Contains("LastChange | text \"Projected change: +3\"", host.Dump("UIRoot/PCUITribesRelationsView/OverHoverRelationRoot"));
        }

        /// <summary>
        /// GAMEPAD: with the cursor mode on, submit clicks the button the cursor is over (the debug
        /// table's header at the screen's middle), which shows the population rows.
        /// </summary>
        [Fact]
        public void GamepadCursorClicksTheButtonItIsOver()
        {
            var host = GameHost.Boot(TextWriter.Null);
            host.Execute("key JoystickButton0");
            host.Execute("key ToggleGamepadCursor");
            host.Execute("frames 2");
            host.Execute("key UISubmit");
            Assert.Equal("2", Text(DebugTable + "RowsRoot/RowPrefab(Clone)[0]/RowElementPrefab(Clone)/PlaceholderText"));
        }

        /// <summary>
        /// NEEDS: the demands show how many citizens are hungry, follow a citizen's status change
        /// the frame after, and a click opens the needs filter.
        /// </summary>
        [Fact]
        public void DemandsCountTheHungryCitizensAndOpenTheNeedsFilter()
        {
            var host = GameHost.Boot(TextWriter.Null);
            host.Execute("frames 1");
            Assert.Equal("5", Text(Demand + "Text"));
            host.Context.Container.Resolve<PCCitizenManager>().GetAllCitizens().First().Die();
            host.Execute("frames 1");
            Assert.Equal("4", Text(Demand + "Text"));
            host.Execute($"click {Demand}Button");
            Assert.True(GameHost.Find("UIRoot/NeedFilterView").activeInHierarchy);
        }
    }
}
